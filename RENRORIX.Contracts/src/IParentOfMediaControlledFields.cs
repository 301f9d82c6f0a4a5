namespace RENRORIX.Contracts
{
  /// <summary>
  /// Parent object that routes media commands to labelled fields inside its text bands.
  /// </summary>
  public interface IParentOfMediaControlledFields
  {
    /// Pass commands along to field objects that are in text bands inside this
    /// parent object.
    /// The field object labels to look for.
    /// The command to pass on to the field object.
    /// The data parameter to pass in with the command.
    /// The list of text band IDs to look inside of.
    /// True if the command was passed on, false if the object is not owned by this object
    /// or a zero text band id was passed in.
    bool PassMediaCommandToFieldInBands(string label, MediaCommands command, object data, int[] bands);
  }
}
