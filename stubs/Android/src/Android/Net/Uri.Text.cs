// Stand-in for Android.Net.Uri: Parse keeps the text of the URI; Path is its decoded path part; Encode
// percent-encodes a text for a URI part.
namespace Android.Net
{
    public partial class Uri
    {
        private string _Text;

        public static Uri Parse(string uriString)
        {
            return new Uri { _Text = uriString };
        }

        public static string Encode(string s)
        {
            return s == null ? null : System.Uri.EscapeDataString(s);
        }

        public string Path => System.Uri.TryCreate(_Text, System.UriKind.Absolute, out System.Uri uri)
            ? System.Uri.UnescapeDataString(uri.AbsolutePath) : _Text?.Split('?', '#')[0];

        public override string ToString()
        {
            return _Text;
        }
    }
}
