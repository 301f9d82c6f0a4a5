// Stands in for the Android platform type Android.OS.Bundle (a key/value bundle passed between app parts).
namespace Android.OS
{
    public partial class Bundle
    {
    }
}
