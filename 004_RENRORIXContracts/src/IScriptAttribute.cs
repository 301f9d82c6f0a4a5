using System;
using Microsoft.Xna.Framework;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Success is 0, so a zero result means the attribute parsed.
  /// </summary>
  public enum ParseAttributeStatus
  {
    Success = 0,      
    UnknownAttribute,         
    UnparsableValue,  
    FatalError,
    Failure = FatalError,
    MissingRequiredAttribute = FatalError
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
