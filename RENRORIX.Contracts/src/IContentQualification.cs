namespace RENRORIX.Contracts
{
    /// <summary>
    /// A named rule deciding whether content may play with the current variables.
    /// </summary>
    public interface IContentQualification
    {
        string Name { get; }
        bool Valid(IVariableContainer variables);
    }

    /// <summary>
    /// The qualification rules that apply together to one piece of content.
    /// </summary>
    public interface IContentQualificationSet
    {
        IContentQualification[] Qualifications { get; }
    }
}
