namespace ZalvaTro.Contracts.Contents
{
    /// <summary>
    /// Marks a deployment content object.
    /// </summary>
    public interface IContent
    {
    }
}
