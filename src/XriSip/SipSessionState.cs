namespace TalleNia.XriSip
{
    /// <summary>
    /// The different SipSession states
    /// </summary>
    public enum SipSessionState
    {
        /// <summary>
        /// Pending is the default value of zero, so a new SIP session starts as pending.
        /// </summary>
        Pending,
        Incall,
        Shutdown
    }
    /// <summary>
    /// Signature of sipsession stage changed handler
    /// </summary>
    /// <param name="state"></param>
    /// <param name="sender"></param>
    public delegate void SipSessionStateHandler(SipSessionState state, SipSession sender); 
}
