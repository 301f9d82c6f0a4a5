// Stand-in for Android.Graphics.PorterDuff: the transfer modes a colour fill can use.
namespace Android.Graphics
{
    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear,
            Src,
            SrcOver,
        }
    }
}
