using TalleNia.Xrc.Misc;
using TalleNia.Xrc;
using TalleNia.XriSip;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.Xrc.Network;
using TalleNia.Xrc.Networking.Messages;
using TalleNia.XriPipes.XriStreamingServer;
using TalleNia.XriPipes;
using TalleNia.XriPipes.Messages;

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
    /// The InterconnectFSM states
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
    /// Triggered when the XriSessionFSM changes states
    /// </summary>
    /// <param name="state">The new XriSessionState</param>
    /// <param name="sender">The XriSessionFSM</param> 
    public delegate void XriSessionStateChangeHandler(XriSessionState state, XriSession sender);
}
