// Stands in for Java's java.util.Enumeration as bound on Android: a forward-only walk over elements.
namespace Java.Util
{
    public partial interface IEnumeration
    {
        bool HasMoreElements { get; }

        object NextElement();
    }
}
