namespace RENRORIX.ScriptEngineLib
{
    /// <summary>
    /// The typed form a ScriptAttribute last cached; aRaw means only the string is current.
    /// </summary>
    public enum AttribTypes
    {
        aUnknown,
        aRaw,
        aFloat,
        aDouble,
        aInt,
        aLong,
        aUInt,
        aBool,
        aTimeSpan,
        aColor
    }
}
