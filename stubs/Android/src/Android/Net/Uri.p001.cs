// Stand-in for Android.Net.Uri: Parse keeps the text of the URI.
namespace Android.Net
{
    public partial class Uri
    {
        private string _Text;

        public static Uri Parse(string uriString)
        {
            return new Uri { _Text = uriString };
        }

        public override string ToString()
        {
            return _Text;
        }
    }
}
