using System.Collections.Generic;
using System.Linq;
using TalleNia.Units;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection.Messages;
using TalleNia.XriCall;
using TalleNia.XriPipes;
using TalleNia.XriPipes.Messages;
using TalleNia.XriPipes.XriStreamingServer;
using TalleNia.XriSip;
using XriConfigurationLib;

namespace TalleNia
{
    /// <summary>
    /// The service's one controller. Start opens the debug console, connects each configured XRC site,
    /// starts the SIP server and opens the streaming server's pipe; the registrations the sites send are
    /// kept here, one record a unit, keyed by the record's MakeKey. A message from the streaming server
    /// goes to the call whose server id it carries; a Ping is answered with a Pong.
    /// </summary>
    public class XriController : IStreamingServerListener
    {
        private static readonly XriController instance = new XriController();

        private readonly XriDebug debug = XriDebug.GetInstance();

        /// <summary>
        /// Every record is read and changed under the lock of this dictionary.
        /// </summary>
        private readonly Dictionary<string, XriUnitRegRecord> registrations = new Dictionary<string, XriUnitRegRecord>();

        private readonly Dictionary<int, UnitType> unitTypes = new Dictionary<int, UnitType>();

        /// <summary>
        /// The calls in progress, and anything else that takes streaming server messages.
        /// </summary>
        private readonly List<IStreamingServerUser> streamingServerUsers = new List<IStreamingServerUser>();
        private readonly HashSet<int> usedPorts = new HashSet<int>();
        private XriNamedPipeServer pipeServer;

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
                site.Start();
            }

            XriSipServer.GetInstance().OnSipInviteReceived += this.OnSipInviteReceived;
            XriSipServer.GetInstance().Start();

            this.pipeServer = new XriNamedPipeServer(XriConfiguration.GetInstance().StreamingServerPipeName);
            this.pipeServer.AddListener(this);
            this.pipeServer.Start();
        }

        public XriNpsTransaction GetStreamingServerTransaction()
        {
            return new XriNpsTransaction(this.pipeServer);
        }

        public void StreamingServerSend(XriStreamingServerMessage msg)
        {
            this.pipeServer.Send(msg);
        }

        /// <summary>
        /// From now on, user gets the streaming server's messages for its StreamingServerId.
        /// </summary>
        public void AddStreamingServerUser(IStreamingServerUser user)
        {
            lock (this.streamingServerUsers)
                this.streamingServerUsers.Add(user);
        }

        public void RemoveStreamingServerUser(IStreamingServerUser user)
        {
            lock (this.streamingServerUsers)
                this.streamingServerUsers.Remove(user);
        }

        public void OnData(XriStreamingServerMessage message)
        {
            if (message is XssPing)
                this.pipeServer.Send(new XssPong { MessageId = message.MessageId });
            var serverId = message is XssEventBase ? ((XssEventBase)message).ServerId
                : message is XssTeardown ? ((XssTeardown)message).StreamingServerId : null;
            if (serverId == null)
                return;
            List<IStreamingServerUser> users;
            lock (this.streamingServerUsers)
                users = this.streamingServerUsers.Where(user => user.StreamingServerId != null && user.StreamingServerId.SequenceEqual(serverId)).ToList();
            users.ForEach(user => user.OnStreamingServerMessage(message));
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
            var dialString = msg as XrcTcDialString;
            if (suReg != null)
            {
                lock (this.registrations)
                    this.unitTypes[suReg.Su.Id] = suReg.Su.Type;
                this.UpdateRegistration<XriSuRegRecord>(XriSuRegRecord.MakeKey(suReg.Su.Id), suReg.Su.Id, site, suReg.Timestamp, true);
                this.Calls().ForEach(call => call.HandleRegistration(site, suReg));
            }
            else if (unitDereg != null)
            {
                this.UpdateRegistration<XriSuRegRecord>(XriSuRegRecord.MakeKey(unitDereg.Unit.Id), unitDereg.Unit.Id, site, unitDereg.Timestamp, false);
                this.Calls().ForEach(call => call.HandleDeregistration(site, unitDereg));
            }
            else if (groupListReg != null)
            {
                foreach (var group in groupListReg.GroupList)
                {
                    this.UpdateRegistration<XriGroupRegRecord>(XriGroupRegRecord.MakeKey(group.Id), group.Id, site, groupListReg.Timestamp,
                        groupListReg.RegOperation == RegOperation.REGISTER);
                }
            }
            else if (dialString != null)
            {
                this.OnDialString(site, dialString);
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
                this.Calls().ForEach(call => call.HandleXrcSiteDisconnect(site));
            }
        }

        /// <summary>
        /// A phone calls a unit: a radio or console set registered on a site gets a private call there, a
        /// group registered on sites a group call to all of them. Any other id, or no free port, is refused.
        /// </summary>
        private void OnSipInviteReceived(XriSipInboundSession sipSession)
        {
            var sites = new List<XrcSite>();
            var unitType = UnitType.Group;
            lock (this.registrations)
            {
                var unit = this.GetRegistration(XriSuRegRecord.MakeKey(sipSession.TargetId)) as XriSuRegRecord;
                var group = this.GetRegistration(XriGroupRegRecord.MakeKey(sipSession.TargetId)) as XriGroupRegRecord;
                if (unit != null && unit.IsRegistered())
                {
                    sites.Add(unit.RegisteredSite);
                    unitType = this.unitTypes[sipSession.TargetId];
                }
                else if (group != null)
                {
                    sites.AddRange(group.RegisteredSites);
                }
            }

            int pcmPort, ipscPort;
            if (sites.Count == 0 || !this.TakeCallPorts(out pcmPort, out ipscPort))
            {
                this.debug.LogLine(DebugLvl.XRI_GEN, "Refusing a call to {0}: {1}", sipSession.TargetId, sites.Count == 0 ? "not registered" : "no free port");
                sipSession.DeclineCall();
                return;
            }
            var call = new XriInboundInterconnectSession(sipSession, XriConfiguration.GetInstance().InterconnectSourceId, unitType, sites, pcmPort, ipscPort);
            this.Keep(call, pcmPort, ipscPort);
            call.Start();
        }

        /// <summary>
        /// A radio dialed a number: an outbound call on an available SIP gateway. While the radio is in
        /// such a call, what it dials is kept in the call's OverDialed.
        /// </summary>
        private void OnDialString(XrcSite site, XrcTcDialString dialString)
        {
            var inCall = this.Calls().OfType<XriOutboundInterconnectSession>().FirstOrDefault(call => call.UnitId == dialString.Radio.Id);
            if (inCall != null)
            {
                inCall.OverDialed.Add(dialString.Digits);
                return;
            }
            var sipSession = XriSipServer.GetInstance().GetOutboundSession();
            int pcmPort = 0, ipscPort = 0;
            if (sipSession == null || !this.TakeCallPorts(out pcmPort, out ipscPort))
            {
                this.debug.LogLine(DebugLvl.XRI_GEN, "No call for radio {0} dialing {1}: {2}", dialString.Radio, dialString.Digits, sipSession == null ? "no available gateway" : "no free port");
                if (sipSession != null)
                    sipSession.State = SipSessionState.Shutdown;
                return;
            }
            sipSession.SetSipUri(dialString.Radio.Id.ToString(), dialString.Digits);
            var outbound = new XriOutboundInterconnectSession(sipSession, XriConfiguration.GetInstance().InterconnectSourceId, dialString.Radio, site, pcmPort, ipscPort);
            outbound.Dialed = dialString.Digits;
            this.Keep(outbound, pcmPort, ipscPort);
            outbound.Start();
        }

        /// <summary>
        /// Keeps a call while it runs (for its streaming server messages and the site events); its ports
        /// are freed when it ends.
        /// </summary>
        private void Keep(XriInterconnectSession call, params int[] ports)
        {
            this.AddStreamingServerUser(call);
            call.OnStateChange += (state, sender) =>
            {
                if (state == XriSessionState.Shutdown)
                {
                    this.RemoveStreamingServerUser(call);
                    this.FreePorts(ports);
                    this.debug.LogLine(DebugLvl.XRI_GEN, "Call ended:{0}", call);
                }
            };
            this.debug.LogLine(DebugLvl.XRI_GEN, "Call started:{0}", call);
        }

        private List<XriInterconnectSession> Calls()
        {
            lock (this.streamingServerUsers)
                return this.streamingServerUsers.OfType<XriInterconnectSession>().ToList();
        }

        /// <summary>
        /// Takes a PCM and an IPSC port for a call; false (and none taken) when a range is full.
        /// </summary>
        private bool TakeCallPorts(out int pcmPort, out int ipscPort)
        {
            var settings = XriConfiguration.GetInstance();
            pcmPort = this.TakePort(settings.PcmUdpPortFirst, settings.PcmUdpPortLast);
            ipscPort = pcmPort > 0 ? this.TakePort(settings.IpscUdpPortFirst, settings.IpscUdpPortLast) : 0;
            if (ipscPort == 0)
                this.FreePorts(pcmPort);
            return ipscPort > 0;
        }

        /// <summary>
        /// The first port of the range that no call holds, taken; 0 when all are held.
        /// </summary>
        private int TakePort(int first, int last)
        {
            lock (this.usedPorts)
            {
                for (var port = first; port <= last; port++)
                {
                    if (this.usedPorts.Add(port))
                        return port;
                }
            }
            return 0;
        }

        private void FreePorts(params int[] ports)
        {
            lock (this.usedPorts)
                this.usedPorts.ExceptWith(ports);
        }
    }
}
