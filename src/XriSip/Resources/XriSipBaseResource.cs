using System.Linq;
using System.Net;
using XriConfigurationLib;

namespace TalleNia.XriSip.Resources
{
    /// <summary>
    /// A configured SIP peer (line or gateway) at a host and port. It is online once it answers the ping
    /// worker's OPTIONS.
    /// </summary>
    public abstract class XriSipBaseResource : ISipResource
    {
        protected XriSipBaseResource(string host, int port)
        {
            this.Host = host;
            this.Port = port;
            IPAddress address;
            this.SipEndPoint = new IPEndPoint(IPAddress.TryParse(host, out address) ? address : Dns.GetHostAddresses(host).First(), port);
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public bool IsOnline { get; set; }

        public IPEndPoint SipEndPoint { get; private set; }

        public abstract bool IsAvailable();

        public abstract bool IsIncall();

        public abstract XriSipResourceType GetSrType();

        public abstract bool Assign(SipSession session);

        public abstract void Free(SipSession session);
    }
}
