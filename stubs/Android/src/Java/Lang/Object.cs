// Stands in for Java.Lang.Object, the base of the Java-side types the code receives (system services, receivers).
namespace Java.Lang
{
    public partial class Object
    {
    }
}
