using System.IO;
using System.Xml;
using System.Xml.Serialization;
using XriConfigurationLib;

namespace TalleNia.XmlLogger
{
    /// <summary>
    /// The event log: each event is appended as one XML element, a line each, to the file the settings
    /// name (EventLogPath).
    /// </summary>
    public class XriEventLog
    {
        private static readonly XriEventLog instance = new XriEventLog();

        public static XriEventLog GetInstance()
        {
            return instance;
        }

        public void Log(object logEvent)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(logEvent.GetType()).Serialize(writer, logEvent, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            }
            lock (this)
            {
                File.AppendAllText(XriConfiguration.GetInstance().EventLogPath, text + "\n");
            }
        }
    }
}
