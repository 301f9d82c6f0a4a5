namespace ContentManager.DataModel
{
    /// <summary>
    /// For serialization purposes, although this class has different properties than
    /// its parent, we need to export it on the player side with the same name and
    /// attribute values.
    /// </summary>
    [ExternalProperty(130)]
    public class SquareLabelFrame : EventListLabelFrame
    {
    }
}
