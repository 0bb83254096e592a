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
