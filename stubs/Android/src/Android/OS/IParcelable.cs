// Stands in for Android.OS.IParcelable: an object an intent can carry as an extra; here extras stay in-process.
namespace Android.OS
{
    public partial interface IParcelable
    {
    }
}
