namespace TalleNia.XriCall
{
    /// <summary>
    /// How a call ended, kept with its shutdown reason.
    /// </summary>
    public enum XriCallStatusDescription
    {
        CompletedCall,
        ProtocolError,
        RadioUnavailable,
        CallTimeout
    }
}
