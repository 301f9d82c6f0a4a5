using System;
using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Success is 0, so a zero result means the attribute parsed. The items use several names for
  /// each result. An item's attribute loop stops on its error value, and the script engine treats
  /// Failure as a major error.
  /// </summary>
  public enum ParseAttributeStatus
  {
    Success = 0,      
    UnknownAttribute,         
    UnparsableValue,  
    FatalError,

    // The value was wrong or could not be applied.
    Error,
    // Nothing was changed yet; not an error.
    Warning,
    // Stop parsing the remaining attributes.
    Terminate,
    MissingRequiredAttribute,

    OK = Success,
    Successful = Success,
    PARSED = Success,
    Parsed = Success,
    ATTRIBUTE_PARSED = Success,
    AttributeSuccessfullyParsed = Success,
    ParseAttributeComplete = Success,
    COMPLETED = Success,
    Completed = Success,
    Done = Success,
    Handled = Success,
    AlteredORInitialized = Success,
    ALTERED = Success,
    Valid = Success,
    // Accepted now, applied when the sorted attributes are processed.
    DeferedAttributeParsing = Success,

    Unknown = UnknownAttribute,
    ATTRIBUTE_UNKNOWN = UnknownAttribute,
    NOT_FOUND = UnknownAttribute,
    NotFound = UnknownAttribute,
    CommandNotFound = UnknownAttribute,
    NOT_PARSED = UnknownAttribute,
    NotParsed = UnknownAttribute,
    NotProcessed = UnknownAttribute,
    Unhandled_Attribute = UnknownAttribute,
    Unhandled = UnknownAttribute,
    NotHandled = UnknownAttribute,
    UnSupported = UnknownAttribute,
    IGNORED = UnknownAttribute,

    INVALID = UnparsableValue,
    Invalid = UnparsableValue,
    ATTRIBUTE_INVALID = UnparsableValue,
    ParseError = UnparsableValue,

    Failure = FatalError,

    ERROR = Error,
    IN_ERROR = Error,
    Failed = Error,
    FAILED = Error,
    General_Failure = Error,
    InvalidAttribute = Error,
    UNABLEPARSE = Error,

    ATTRIBUTE_NOT_CHANGED = Warning,
    NotAltered = Warning,
    Undone = Warning,
    Incompleted = Warning,
    PartialSuccess = Warning
  }

  /// <summary>
  /// Script attribute value readable as any of several typed forms.
  /// </summary>
  public interface IScriptAttribute
    {
        /// <summary>
        /// Returns false when the attribute name or value is not accepted.
        /// </summary>
        bool SetAttribute(string name, string value);
        string Value { get; }
        float fValue { get;}
        double dValue { get; }
        int lValue { get; }
        long llValue { get; }
        uint uValue { get; }
        bool bValue { get; }
        TimeSpan tsValue { get; }
        Color ColorValue { get; }
        /// <summary>
        /// Each TryParse overload writes to the ref argument only on success and returns whether it
        /// parsed.
        /// </summary>
        bool TryParse(ref float attributeValue);
        bool TryParse(ref int attributeValue);
        bool TryParse(ref long attributeValue);
        bool TryParse(ref double attributeValue);
        bool TryParse(ref bool attributeValue);
        bool TryParse(ref TimeSpan attributeValue);
        bool TryParse(ref Color attributeValue);
        bool TryParse(ref uint attributeValue);
    }
}
