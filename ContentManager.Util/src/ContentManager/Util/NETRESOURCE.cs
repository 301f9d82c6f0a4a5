using System.Runtime.InteropServices;

namespace ContentManager.Util
{
    /// <summary>
    /// The Win32 description of a network resource passed to the mpr.dll connection functions
    /// declared in <see cref="Net"/>.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class NETRESOURCE
    {
        public int dwScope;
        public int dwType;
        public int dwDisplayType;
        public int dwUsage;
        public string lpLocalName;
        public string lpRemoteName;
        public string lpComment;
        public string lpProvider;
    }
}
