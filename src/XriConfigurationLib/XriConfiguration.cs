using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace XriConfigurationLib
{
    /// <summary>
    /// The service's settings, read from one XML file with XmlSerializer. GetInstance returns the
    /// settings last loaded, or the defaults before any load.
    /// </summary>
    public class XriConfiguration
    {
        private static XriConfiguration instance = new XriConfiguration();

        public static XriConfiguration GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Reads the settings file and makes it the instance. Throws when the file cannot be read.
        /// </summary>
        public static XriConfiguration Load(string path)
        {
            using (var str = File.OpenRead(path))
            {
                instance = (XriConfiguration)new XmlSerializer(typeof(XriConfiguration)).Deserialize(str);
            }
            return instance;
        }

        /// <summary>
        /// How long a trusted-connection transaction waits for its reply.
        /// </summary>
        public int DefaultMessageTimeoutMs { get; set; } = 5000;

        public List<XrcSiteConfiguration> XrcSites { get; set; } = new List<XrcSiteConfiguration>();

        /// <summary>
        /// The service's own address, which it gives its SIP peers for the audio.
        /// </summary>
        public LanConfiguration Lan1 { get; set; } = new LanConfiguration();

        /// <summary>
        /// The TCP ports the SIP server listens on; the first is used.
        /// </summary>
        public List<SipListenPort> SipListenPorts { get; set; } = new List<SipListenPort>();

        /// <summary>
        /// With digest on, a request without the right credentials is challenged (401) and not processed;
        /// requests the service sends carry the credentials.
        /// </summary>
        public bool SipDigestEnabled { get; set; }

        public string SipDigestUsername { get; set; }

        public string SipDigestPassword { get; set; }

        public string SipDigestRealm { get; set; }

        /// <summary>
        /// The SIP lines and gateways calls come from and go to.
        /// </summary>
        public List<SipResourceConfiguration> SipResources { get; set; } = new List<SipResourceConfiguration>();

        /// <summary>
        /// How many calls one gateway takes at a time.
        /// </summary>
        public int TotalCallsAllowed { get; set; }

        /// <summary>
        /// A call in progress ends after this long, with warnings in its last 10 s.
        /// </summary>
        public long MaxCallTimeMs { get; set; }

        /// <summary>
        /// An inbound call the radio does not answer ends after this long.
        /// </summary>
        public long InboundRingTimeoutMs { get; set; }

        /// <summary>
        /// How often the phone hears another ring while the radio is called.
        /// </summary>
        public long InboundRingIntervalMs { get; set; }

        /// <summary>
        /// The source id the calls the service makes carry on the radio network.
        /// </summary>
        public int InterconnectSourceId { get; set; }

        /// <summary>
        /// Each call takes a UDP port from each range: PCM for the phone's audio, IPSC for the radio's.
        /// </summary>
        public int PcmUdpPortFirst { get; set; }

        public int PcmUdpPortLast { get; set; }

        public int IpscUdpPortFirst { get; set; }

        public int IpscUdpPortLast { get; set; }

        /// <summary>
        /// DTMF digits from the phone that end a call.
        /// </summary>
        public string DtmfShutdownSequence { get; set; }

        /// <summary>
        /// The named pipe the streaming server connects to.
        /// </summary>
        public string StreamingServerPipeName { get; set; }

        /// <summary>
        /// The file the event log appends to.
        /// </summary>
        public string EventLogPath { get; set; }
    }

    public class LanConfiguration
    {
        public string IpAddress { get; set; }
    }

    public class SipListenPort
    {
        public int Port { get; set; }
    }

    public class SipResourceConfiguration
    {
        public XriSipResourceType Type { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }
    }

    /// <summary>
    /// One XRC site the service connects to.
    /// </summary>
    public class XrcSiteConfiguration
    {
        public int SiteId { get; set; }

        public int NetworkId { get; set; }

        public string Host { get; set; }

        public int Port { get; set; }
    }
}
