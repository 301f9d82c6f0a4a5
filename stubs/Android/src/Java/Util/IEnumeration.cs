<<<<<<< HEAD
// Stands in for Java's java.util.Enumeration as bound on Android: a forward-only walk over elements.
=======
// Stands in for Java.Util.IEnumeration: a one-pass sequence of objects.
>>>>>>> main
namespace Java.Util
{
    public partial interface IEnumeration
    {
        bool HasMoreElements { get; }

<<<<<<< HEAD
        object NextElement();
=======
        Java.Lang.Object NextElement();
>>>>>>> main
    }
}
