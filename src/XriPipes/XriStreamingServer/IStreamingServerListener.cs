using TalleNia.XriPipes.Messages;

namespace TalleNia.XriPipes.XriStreamingServer
{
    /// <summary>
    /// Provides an interface for a class to listen to incoming messages from the XRI Streaming Server
    /// </summary>
    public interface IStreamingServerListener
    {
        /// <summary>
        /// Receives every message from the streaming server.
        /// </summary>
        void OnData(XriStreamingServerMessage message);
    }
}
