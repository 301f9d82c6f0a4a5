namespace RENRORIX.Contracts
{
    /// <summary>
    /// Status codes every game component can report, apart from its own codes (which are -1 and
    /// up): the component was cleared, started or ended a play.
    /// </summary>
    public static class StatusCodes
    {
        public const int ClearStatus = -2;
        public const int StartStatus = -3;
        public const int EndStatus = -4;
    }
}
