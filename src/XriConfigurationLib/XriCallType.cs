namespace XriConfigurationLib
{
    /// <summary>
    /// The kind of call a call-processing log line speaks of.
    /// </summary>
    public enum XriCallType
    {
        Unknown,
        Outgoing,
        Individual,
        CALLED
    }
}
