// Stand-in for Java.Lang.JavaSystem (java.lang.System): the process environment.
namespace Java.Lang
{
    public partial class JavaSystem : Java.Lang.Object
    {
        /// <summary>The value of an environment variable, or null when it is not set.</summary>
        public static string Getenv(string name)
        {
            return System.Environment.GetEnvironmentVariable(name);
        }
    }
}
