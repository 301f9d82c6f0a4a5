// Stands in for Android.Graphics.BitmapFactory: images of the app's resources, from the resources folder.
namespace Android.Graphics
{
    public partial class BitmapFactory
    {
        /// <summary>
        /// Null when the resources hold no image for the id.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            string path = res.GetResourceFile(id);
            return path == null ? null : DecodeFile(path);
        }
    }
}
