using System.Collections.Generic;
using TalleNia.Units;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.XriSip;
using XriConfigurationLib;

namespace TalleNia
{
    /// <summary>
    /// The service's one controller. Start opens the debug console, connects each configured XRC site and
    /// starts the SIP server; the registrations the sites send are kept here, one record a unit, keyed by the record's
    /// MakeKey.
    /// </summary>
    public class XriController
    {
        private static readonly XriController instance = new XriController();

        private readonly XriDebug debug = XriDebug.GetInstance();
        private readonly List<XrcSite> sites = new List<XrcSite>();

        /// <summary>
        /// Every record is read and changed under the lock of this dictionary.
        /// </summary>
        private readonly Dictionary<string, XriUnitRegRecord> registrations = new Dictionary<string, XriUnitRegRecord>();

        public static XriController GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// How many calls one SIP gateway takes at a time (from the settings).
        /// </summary>
        public int TotalCallsAllowed
        {
            get { return XriConfiguration.GetInstance().TotalCallsAllowed; }
        }

        public XriLicenseManager LicenseManager { get; } = new XriLicenseManager();

        public void Start()
        {
            var console = new DebugOutputTcp();
            console.NewLine = "\r\n";
            this.debug.AddOutput(console);

            foreach (var settings in XriConfiguration.GetInstance().XrcSites)
            {
                var site = new XrcSite(settings.SiteId, settings.NetworkId, settings.Host, settings.Port);
                site.OnTcMessage += this.OnSiteMessage;
                site.OnConnectionStatus += this.OnSiteConnectionStatus;
                this.sites.Add(site);
                site.Start();
            }

            XriSipServer.GetInstance().Start();
        }

        /// <summary>
        /// The record for a key made by XriSuRegRecord.MakeKey or XriGroupRegRecord.MakeKey, or null when
        /// no site ever sent that unit.
        /// </summary>
        public XriUnitRegRecord GetRegistration(string key)
        {
            XriUnitRegRecord record;
            lock (this.registrations)
            {
                this.registrations.TryGetValue(key, out record);
            }
            return record;
        }

        private void OnSiteMessage(object sender, XrcTcMsg msg)
        {
            var site = (XrcSite)sender;
            var suReg = msg as XrcTcSuReg;
            var unitDereg = msg as XrcTcUnitDereg;
            var groupListReg = msg as XrcTcGroupListReg;
            if (suReg != null)
            {
                this.UpdateRegistration<XriSuRegRecord>(XriSuRegRecord.MakeKey(suReg.Su.Id), suReg.Su.Id, site, suReg.Timestamp, true);
            }
            else if (unitDereg != null)
            {
                this.UpdateRegistration<XriSuRegRecord>(XriSuRegRecord.MakeKey(unitDereg.Unit.Id), unitDereg.Unit.Id, site, unitDereg.Timestamp, false);
            }
            else if (groupListReg != null)
            {
                foreach (var group in groupListReg.GroupList)
                {
                    this.UpdateRegistration<XriGroupRegRecord>(XriGroupRegRecord.MakeKey(group.Id), group.Id, site, groupListReg.Timestamp,
                        groupListReg.RegOperation == RegOperation.REGISTER);
                }
            }
        }

        private void UpdateRegistration<T>(string key, int id, XrcSite site, long timestamp, bool register) where T : XriUnitRegRecord, new()
        {
            lock (this.registrations)
            {
                XriUnitRegRecord record;
                if (!this.registrations.TryGetValue(key, out record))
                {
                    record = new T { Id = id };
                    this.registrations.Add(key, record);
                }
                if (register)
                    record.Register(site, timestamp);
                else
                    record.Deregister(site, timestamp);
                this.debug.LogLine(DebugLvl.XRC_MSG, "{0} from {1}: {2}", register ? "Registration" : "Deregistration", site.Key, record);
            }
        }

        /// <summary>
        /// A site whose link stopped holds no unit any more.
        /// </summary>
        private void OnSiteConnectionStatus(XrcSite site, SiteConnectionStatus status)
        {
            this.debug.LogLine(DebugLvl.XRC_CON, "Site {0} at {1}: {2}", site.Key, site.HostAddress, status);
            if (status == SiteConnectionStatus.Disconnected)
            {
                lock (this.registrations)
                {
                    foreach (var record in this.registrations.Values)
                    {
                        record.Deregister(site);
                    }
                }
            }
        }
    }
}
