namespace ZalvaTro.Contracts.Contents
{
    /// <summary>
    /// Marks a content item of the data model.
    /// </summary>
    public interface IContent
    {
    }
}
