namespace RENRORIX.Contracts
{
    /// <summary>
    /// Builds content qualification rules from XML text.
    /// </summary>
    public interface IQualificationFactory
    {
        IContentQualification GetQualification(string xmlData);
        IContentQualificationSet GetQualificationSet(string xmlData);
    }
}
