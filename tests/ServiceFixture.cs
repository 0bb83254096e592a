using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TalleNia;
using Xunit;
using XriConfigurationLib;

namespace Xri.Tests
{
    /// <summary>
    /// The service started once as Program starts it: settings loaded, then the controller. Its peers are
    /// played by the test: two XRC sites, one SIP line, one SIP gateway, a second gateway where nothing
    /// listens, a second line on the default SIP port, and the streaming server. Digest is on at the start, so the SIP server holds the credentials, and then
    /// switched off; a test that wants it switches it on.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        public readonly FakeSite Site = new FakeSite();
        public readonly FakeSite OtherSite = new FakeSite();
        public readonly SipPeer Line = new SipPeer();
        public readonly SipPeer Gateway = new SipPeer { AnswerOptions = true };
        public readonly int DeadPort;
        public readonly string PipeName = "xri-test-" + Guid.NewGuid().ToString("N");
        public readonly FakeStreamingServer StreamingServer;

        public ServiceFixture()
        {
            var dead = new TcpListener(IPAddress.Loopback, 0);
            dead.Start();
            this.DeadPort = ((IPEndPoint)dead.LocalEndpoint).Port;
            dead.Stop();

            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<XriConfiguration><DefaultMessageTimeoutMs>2000</DefaultMessageTimeoutMs><XrcSites><XrcSiteConfiguration>"
                + "<SiteId>3</SiteId><NetworkId>1</NetworkId><Host>127.0.0.1</Host><Port>" + this.Site.Port + "</Port></XrcSiteConfiguration><XrcSiteConfiguration>"
                + "<SiteId>4</SiteId><NetworkId>1</NetworkId><Host>127.0.0.1</Host><Port>" + this.OtherSite.Port + "</Port></XrcSiteConfiguration></XrcSites>"
                + "<Lan1><IpAddress>127.0.0.1</IpAddress></Lan1><SipListenPorts><SipListenPort><Port>" + SipPeer.ServicePort + "</Port></SipListenPort></SipListenPorts>"
                + "<SipDigestEnabled>true</SipDigestEnabled><SipDigestUsername>xri</SipDigestUsername><SipDigestPassword>secret</SipDigestPassword><SipDigestRealm>test</SipDigestRealm>"
                + "<SipResources>" + Resource("Line", this.Line.Port) + Resource("Gateway", this.Gateway.Port) + Resource("Gateway", this.DeadPort) + Resource("Line", 5060) + "</SipResources>"
                + "<TotalCallsAllowed>1</TotalCallsAllowed><MaxCallTimeMs>60000</MaxCallTimeMs><InboundRingTimeoutMs>30000</InboundRingTimeoutMs>"
                + "<InboundRingIntervalMs>3000</InboundRingIntervalMs><InterconnectSourceId>9000</InterconnectSourceId><PcmUdpPortFirst>40000</PcmUdpPortFirst>"
                + "<PcmUdpPortLast>40009</PcmUdpPortLast><IpscUdpPortFirst>41000</IpscUdpPortFirst><IpscUdpPortLast>41009</IpscUdpPortLast>"
                + "<DtmfShutdownSequence>##</DtmfShutdownSequence><EventLogPath>" + Path.GetTempFileName() + "</EventLogPath>"
                + "<StreamingServerPipeName>" + this.PipeName + "</StreamingServerPipeName></XriConfiguration>");
            XriConfiguration.Load(path);
            XriController.GetInstance().Start();
            XriConfiguration.GetInstance().SipDigestEnabled = false;
            this.Site.Accept();
            this.OtherSite.Accept();
            this.StreamingServer = new FakeStreamingServer(this.PipeName) { AutoAnswer = true };
        }

        private static string Resource(string type, int port)
        {
            return "<SipResourceConfiguration><Type>" + type + "</Type><Host>127.0.0.1</Host><Port>" + port + "</Port></SipResourceConfiguration>";
        }

        public void Dispose()
        {
            this.Site.Dispose();
            this.OtherSite.Dispose();
            this.Line.Dispose();
            this.Gateway.Dispose();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
