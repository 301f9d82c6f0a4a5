namespace ContentManager
{
    /// <summary>
    /// StatusCode values of the components that render media: the content is shown, and the media
    /// started, was stopped, played to its end or was broken off.
    /// </summary>
    public static class ContentRenderer
    {
        public const int EXPANDED = 100;
        public const int MEDIA_STARTED = 101;
        public const int MEDIA_STOPPED = 102;
        public const int MEDIA_COMPLETED = 103;
        public const int MEDIA_ABORTED = 104;
    }
}
