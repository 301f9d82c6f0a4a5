namespace Common.Engine
{
    /// <summary>
    /// The display size screens and menus are laid out for (landscape); panels scale it to the
    /// real display.
    /// </summary>
    public static class EngineSettings
    {
        public const int ReferenceDisplayWidth = 1920;
        public const int ReferenceDisplayHeight = 1080;
    }
}
