using System;
using System.Net;
using Konnetic.Signalling.Sip;
using TalleNia.Util;
using XriConfigurationLib;

namespace TalleNia.XriSip
{
    /// <summary>
    /// The SIP leg of a call. It starts Pending; entering Shutdown (once) sends a BYE when the call was in
    /// progress and SendByeOnShutdown holds, frees the SIP resource, then tells the subscribers.
    /// </summary>
    public abstract class SipSession
    {
        private SipSessionState state = SipSessionState.Pending;

        protected SipUri localUri;
        protected SipUri peerUri;

        protected SipSession()
        {
            this.SendByeOnShutdown = true;
        }

        /// <summary>
        /// The SIP Call-ID.
        /// </summary>
        public string CallId { get; protected set; }

        public event SipSessionStateHandler OnSessionStateChange;

        /// <summary>
        /// Setting it raises OnSessionStateChange on the setting thread when the state changes. A session
        /// in Shutdown stays there.
        /// </summary>
        public SipSessionState State
        {
            get
            {
                return this.state;
            }
            set
            {
                SipSessionState old;
                lock (this)
                {
                    old = this.state;
                    if (old == value || old == SipSessionState.Shutdown)
                        return;
                    this.state = value;
                }
                if (value == SipSessionState.Shutdown)
                {
                    if (old == SipSessionState.Incall && this.SendByeOnShutdown)
                    {
                        try
                        {
                            this.Bye();
                        }
                        catch (Exception e)
                        {
                            XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "BYE failed for {0}: {1}", this.CallId, e.Message);
                        }
                    }
                    if (this.SipResource != null)
                        this.SipResource.Free(this);
                }
                var handler = this.OnSessionStateChange;
                if (handler != null)
                    handler(value, this);
            }
        }

        public CodecType Codec { get; set; }

        /// <summary>
        /// The service's port that takes the peer's audio.
        /// </summary>
        public int InMediaPort { get; set; }

        /// <summary>
        /// Where the peer takes its audio.
        /// </summary>
        public IPEndPoint OutMediaEndPoint { get; set; }

        public ISipResource SipResource { get; private set; }

        public bool SendByeOnShutdown { get; set; }

        public virtual SipUri From
        {
            get { return this.localUri; }
        }

        public virtual SipUri To
        {
            get { return this.peerUri; }
        }

        /// <summary>
        /// Takes the resource for this session; false when the resource refuses it.
        /// </summary>
        public bool SetSipResource(ISipResource resource)
        {
            if (!resource.Assign(this))
                return false;
            this.SipResource = resource;
            return true;
        }

        /// <summary>
        /// The local URI is on the service's SIP port.
        /// </summary>
        protected void SetSipUri(string fromUser, string fromHost, string toUser, string toHost, int toPort)
        {
            this.localUri = new SipUri(string.Format("sip:{0}@{1}:{2}", fromUser, fromHost, XriConfiguration.GetInstance().SipListenPorts[0].Port));
            this.peerUri = new SipUri(string.Format("sip:{0}@{1}:{2}", toUser, toHost, toPort));
        }

        public abstract void Bye();

        public virtual void CancelReceived()
        {
            this.SendByeOnShutdown = false;
            this.State = SipSessionState.Shutdown;
        }

        public virtual void ByeReceived()
        {
            this.SendByeOnShutdown = false;
            this.State = SipSessionState.Shutdown;
        }

        public override string ToString()
        {
            return string.Format("SIP session {0} {1} {2} -> {3}", this.CallId, this.State, this.From, this.To);
        }
    }
}
