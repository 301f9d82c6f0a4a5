// Stands in for Android.App.Application: the app process, whose context outlives the activities.
namespace Android.App
{
    public partial class Application : Android.Content.Context
    {
        private static readonly Application _Context = new Application();

        /// <summary>
        /// The application context.
        /// </summary>
        public static Android.Content.Context Context => _Context;
    }
}
