namespace RENRORIX.Contracts
{
    /// <summary>
    /// Optional lower and upper bounds; each bound applies only when its enabled flag is set.
    /// </summary>
    public interface IMinMax
    {
        void SetMinMaxData(bool minEnabled, uint minValue, bool maxEnabled, uint maxValue, IDataStore dataStore);
        void GetMinMaxData(out bool minEnabled, out uint minValue, out bool maxEnabled, out uint maxValue);
    }
}
