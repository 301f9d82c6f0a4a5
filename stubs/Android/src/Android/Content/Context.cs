// Stands in for the Android platform type Android.Content.Context (access to the application's environment).
namespace Android.Content
{
    public partial class Context
    {
    }
}
