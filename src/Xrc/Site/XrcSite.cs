using System;
using TalleNia.Util;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;

namespace TalleNia.Xrc.Site
{
    /// <summary>
    /// One XRC site, reached over its own trusted connection. Every message the site sends is raised on
    /// OnTcMessage with this site as sender. A change of the link is raised on OnConnectionStatus:
    /// Connected once started, Error when it cannot be opened, Disconnected when it stops.
    /// </summary>
    public class XrcSite
    {
        /// <summary>
        /// How often the link is looked at to see whether it stopped.
        /// </summary>
        private const int LINK_CHECK_INTERVAL_MS = 1000;

        private readonly XrcTrustedNetServer server;
        private readonly System.Timers.Timer linkTimer = new System.Timers.Timer(LINK_CHECK_INTERVAL_MS);

        public XrcSite(int siteId, int networkId, string hostAddress, int port)
        {
            this.server = new XrcTrustedNetServer(siteId, networkId, hostAddress, port);
            this.server.OnXrcTcMsg += (sender, msg) =>
            {
                var handler = this.OnTcMessage;
                if (handler != null)
                    handler(this, msg);
            };
            this.linkTimer.Elapsed += this.OnLinkTimer;
        }

        public event XrcTcMsgHandler OnTcMessage;

        public event SiteConnectionEventHandler OnConnectionStatus;

        public string Key
        {
            get { return "SITE_" + this.NetworkId + "_" + this.SiteId; }
        }

        public int SiteId
        {
            get { return this.server.SiteNo; }
        }

        public int NetworkId
        {
            get { return this.server.NetworkId; }
        }

        public string HostAddress
        {
            get { return this.server.HostAddress; }
        }

        /// <summary>
        /// Opens the trusted connection.
        /// </summary>
        public void Start()
        {
            try
            {
                this.server.StartServer();
                this.linkTimer.Start();
                this.SetStatus(SiteConnectionStatus.Connected);
            }
            catch (Exception e)
            {
                XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Cannot connect to site {0} at {1}:{2}: {3}", this.Key, this.HostAddress, this.server.Port, e.Message);
                this.server.StopServer();
                this.SetStatus(SiteConnectionStatus.Error);
            }
        }

        public XrcTrustedNetServer.XrcTcTrans GetTransaction()
        {
            return this.server.GetTransaction();
        }

        private void OnLinkTimer(object sender, System.Timers.ElapsedEventArgs args)
        {
            if (!this.server.IsConnected)
            {
                this.linkTimer.Stop();
                this.SetStatus(SiteConnectionStatus.Disconnected);
            }
        }

        private void SetStatus(SiteConnectionStatus status)
        {
            var handler = this.OnConnectionStatus;
            if (handler != null)
                handler(this, status);
        }
    }
}
