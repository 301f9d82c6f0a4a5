// Stands in for Java.Util.IEnumeration: a one-pass sequence of objects.
namespace Java.Util
{
    public partial interface IEnumeration
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }
}
