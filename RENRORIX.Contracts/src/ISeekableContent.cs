using System.Collections.Generic;
using System.Linq;

namespace RENRORIX.Contracts
{
  /// <summary>
  /// Each operation uses different fields of ISeekEventArgs: PageNumber, FieldNameValuePairs or
  /// CanWrap.
  /// </summary>
  public enum SeekOperation{//NOTE: must change these ISeekEventArgs implementations if these are changed.
    FieldNameValue,
    FirstPage,
    LastPage,
    PrevPage,
    NextPage,
    PageNumber,

    FirstMatch = FieldNameValue,
    SeekByField = FieldNameValue,
    MoveFirst = FirstPage,
    MoveLast = LastPage,
    PreviousPage = PrevPage,
    MovePrevious = PrevPage,
    Rewind = PrevPage,
    MoveNext = NextPage,
    FastForward = NextPage,
    MoveToPosition = PageNumber
  };
  public interface ISeekEventArgs
  {
    SeekOperation Operation { get; }

    //for seek to Prev and Next pages, whether you can wrap around from the beginning to the end and vice versa.
    bool CanWrap { get; }

    //a page number if this is a seektopage operation
    int PageNumber { get; }

    //a set of fieldname-value pairs if the operation is a seektofieldnamevalue 
    IDictionary<string, string> FieldNameValuePairs { get; }
  }

  /// <summary>
  /// Content that can page or seek when a script asks; returns whether the seek was handled.
  /// </summary>
  public interface ISeekableContent
  {
    bool SeekFromScript(ISeekEventArgs args);
  }
}
