namespace RENRORIX.Contracts
{
    /// <summary>
    /// The components' own status codes that the image and network event items log plays on: 0 an
    /// image component's new image and an event sender's error, 1 an image component without an
    /// image, an event sender working and an event receiver's error, 2 an event receiver working.
    /// </summary>
    public static class StatusCodes
    {
        public const int ClearStatus = 1;
        public const int StartStatus = 2;
        public const int EndStatus = 0;
    }
}
