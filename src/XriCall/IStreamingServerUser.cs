using TalleNia.XriPipes.Messages;

namespace TalleNia.XriCall
{
    /// <summary>
    /// Provides an interface for callback of comprehensive actions associated with the Streaming Server.
    /// To be implemented by the FSM
    /// </summary>
    public interface IStreamingServerUser
    {
        /// <summary>
        /// Stores the unique session id of the Streaming Server
        /// </summary>
        byte[] StreamingServerId { get; set; } 

        /// <summary>
        /// Called when a message from the Streaming Server is received
        /// </summary>
        /// <param name="msg">The message from the Streaming Server</param>
        void OnStreamingServerMessage(XriStreamingServerMessage msg);
    }
}
