namespace RENRORIX
{
    /// <summary>
    /// Positions in the wait handle array of the log cleanup thread, as WaitAny reports them.
    /// </summary>
    internal enum Offsets
    {
        WaitHandle_0 = 0,
        WaitHandle_1,
        WaitHandle_2
    }
}
