// Stands in for Android.Content.ComponentName: a package and a class in it.
namespace Android.Content
{
    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public ComponentName(Context pkg, Java.Lang.Class cls) : this(pkg.PackageName, cls.Name)
        {
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }
}
