namespace SystemConfig
{
    /// <summary>
    /// Return codes of the plugin's Start, Stop and Reset; the values match the base
    /// RENRORIXGameInterface (0 on success, -1 when Start finds the plugin already started).
    /// </summary>
    public enum RESULT
    {
        ALERADY_STARTED = -1,
        RETURN_SUCCESS = 0
    }
}
