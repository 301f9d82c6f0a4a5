namespace AlvoNo
{
    /// <summary>
    /// Values of a live data component's _RunStartupState.
    /// </summary>
    public static class StartupState
    {
        public const int Uninitialized = 0;
        public const int Complete = 2;
    }
}
