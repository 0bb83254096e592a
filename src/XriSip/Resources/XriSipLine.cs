using XriConfigurationLib;

namespace TalleNia.XriSip.Resources
{
    /// <summary>
    /// A SIP line: one call at a time.
    /// </summary>
    public class XriSipLine : XriSipBaseResource
    {
        private SipSession session;

        public XriSipLine(string host, int port)
            : base(host, port)
        {
        }

        public override bool IsAvailable()
        {
            return this.IsOnline && !this.IsIncall();
        }

        public override bool IsIncall()
        {
            return this.session != null;
        }

        public override XriSipResourceType GetSrType()
        {
            return XriSipResourceType.LineResource;
        }

        /// <summary>
        /// A call that comes in from the line takes it while it is free, whether or not it answered pings yet.
        /// </summary>
        public override bool Assign(SipSession session)
        {
            lock (this)
            {
                if (this.session != null)
                    return false;
                this.session = session;
                return true;
            }
        }

        public override void Free(SipSession session)
        {
            lock (this)
            {
                if (this.session == session)
                    this.session = null;
            }
        }

        public override string ToString()
        {
            return string.Format("SIP Line Resource Host:{0}, Port {1}, In call:{2}, IsOnline:{3}", this.Host, this.Port, this.IsIncall(), this.IsOnline);
        }
    }
}
