namespace RENRORIX.Contracts
{
  /// <summary>
  /// Log file entry whose name is combined with a numeric extension index.
  /// </summary>
  public interface ILogFile
  {
    int ExtensionIndex { get; set; }
    string FileName { get; set; }
  }
}
