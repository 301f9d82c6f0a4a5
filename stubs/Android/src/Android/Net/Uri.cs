// Stands in for the Android platform type Android.Net.Uri (an immutable URI reference).
namespace Android.Net
{
    public partial class Uri
    {
    }
}
