namespace XriConfigurationLib
{
    /// <summary>
    /// Sent on the wire as one byte. Radio is zero.
    /// </summary>
    public enum UnitType
    {
        Radio = 0,
        Consoleset = 1,
        Group = 2
    }
}
