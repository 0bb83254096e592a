namespace TalleNia.XriCall
{
    /// <summary>
    /// The different types of shutdown reasons
    /// </summary>
    public enum XriSessionShutdownReason
    {
        /// <summary>
        /// NormalShutdown is the default value of zero.
        /// </summary>
        NormalShutdown,
        ErrorShutdown
    }

    /// <summary>
    /// The XriSession states
    /// </summary>
    public enum XriSessionState
    {
        /// <summary>
        /// Idle is the default value of zero, so a new session starts in Idle.
        /// </summary>
        Idle,
        Incall,
        Shutdown
    }

    /// <summary>
    /// Triggered when the XriSession changes states
    /// </summary>
    /// <param name="state">The new XriSessionState</param>
    /// <param name="sender">The XriSession</param> 
    public delegate void XriSessionStateChangeHandler(XriSessionState state, XriSession sender);
}
