// Stands in for Java.Lang.JavaSystem (java.lang.System): ending the process.
namespace Java.Lang
{
    public partial class JavaSystem
    {
        public static void Exit(int status)
        {
            System.Environment.Exit(status);
        }
    }
}
