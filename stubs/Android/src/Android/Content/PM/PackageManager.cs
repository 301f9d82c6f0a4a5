// Stands in for Android.Content.PM.PackageManager, PackageInfo and the manifest enums LaunchMode and ConfigChanges.
// A package is a loaded assembly of that name; its version code is the assembly version's build number.
using System;
using System.Linq;

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public partial class PackageManager : Java.Lang.Object
    {
        public static PackageManager Instance { get; } = new PackageManager();

        public partial class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>
        /// The flags are ignored in this stub, whereas Android uses them to choose which extra
        /// details the returned PackageInfo carries.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == packageName);
            if (assembly == null)
            {
                throw new NameNotFoundException(packageName);
            }
            Version version = assembly.GetName().Version ?? new Version();
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(), VersionCode = version.Build };
        }
    }
}
