using System.Net;

namespace TalleNia.XriSip
{
    /// <summary>
    /// Represents an interface for a source of a SIP connection
    /// </summary>
    public interface ISipResource
    {
        /// <summary>
        /// Unique hostname or IP
        /// </summary>
        string Host { get; }

        /// <summary>
        /// The SIP port
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Checks whether the resource is available or not
        /// </summary>
        /// <returns></returns>
        bool IsAvailable();

        /// <summary>
        /// Gets or sets whether the SIP resource is online
        /// </summary>
        bool IsOnline { get; set; }

        /// <summary>
        /// Determines whether the SIP connection is in use
        /// </summary>
        /// <returns></returns>
        bool IsIncall();

        /// <summary>
        /// Marks the resource as taken
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        bool Assign(SipSession session);

        /// <summary>
        /// Frees the SIP resource for use
        /// </summary>
        /// <param name="session"></param>
        void Free(SipSession session);

        /// <summary>
        /// The IP address of the SIP source
        /// </summary>
        IPEndPoint SipEndPoint { get; }

    }
}
