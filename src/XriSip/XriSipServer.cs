/*
 * Runs a SIP endpoint over TCP that accepts calls from configured line and gateway resources,
 * handles OPTIONS, BYE and CANCEL, and sends requests on behalf of sessions. Start reads the
 * configuration, fills the resource table, wires the core's events, and then starts listening and
 * the background ping worker. Incoming requests are dispatched by their runtime type to the
 * HandleRequest overloads, one at a time. Sessions are kept by Call-ID in a shared dictionary that
 * CANCEL and BYE look up, and a session leaves it on reaching Shutdown. Optional digest
 * authentication challenges requests with single-use nonces, and the ping worker marks resources
 * online or offline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using TalleNia.Util;
using Konnetic.Signalling.Sip;
using Konnetic.Net.Transport;
using Konnetic.Signalling.Sip.Advanced;
using TalleNia.MethodExtensions;
using TalleNia.XriSip.Resources;
using XriConfigurationLib;

namespace TalleNia.XriSip
{
    /// <summary>
    /// Callers reach the server through GetInstance, which creates it on the first call and returns
    /// that same instance afterwards.
    /// </summary>
    public class XriSipServer
    {
        /// <summary>
        /// Start replaces this instance with a new one, so handlers and listening always belong to
        /// the core built there.
        /// </summary>
        private SipCore sipCore = new SipCore();
        /// <summary>
        /// Lines and gateways built from configuration in Start, in configuration order; lookups
        /// that use FirstOrDefault therefore prefer earlier entries. Guarded by locking the list
        /// itself.
        /// </summary>
        private List<ISipResource> resourceTab = new List<ISipResource>();
        /// <summary>
        /// Tracked sessions keyed by SIP Call-ID; guarded by locking the dictionary itself, which
        /// both request handlers and session state callbacks do.
        /// </summary>
        private Dictionary<string,SipSession> activeSessions = new Dictionary<string,SipSession>();
        /// <summary>
        /// Serialises all requests raised by the core's RequestReceived event, so HandleRequest
        /// overloads never run concurrently from that path.
        /// </summary>
        private object requestLocker = new object();
        /// <summary>
        /// Nonces sent in 401 challenges that no request has used yet; one is removed when a
        /// request authenticates with it.
        /// </summary>
        private HashSet<string> issuedNonces = new HashSet<string>();
        /// <summary>
        /// Pause between ping rounds, in milliseconds.
        /// </summary>
        private const int PING_TIMER_MS = 5000;
        /// <summary>
        /// Consecutive failed ICMP pings after which a resource is set offline.
        /// </summary>
        private const int MISSED_ICMP_PING_THRESHOLD = 3;
        /// <summary>
        /// Port assumed for a Via sent-by value that carries no port.
        /// </summary>
        private const int SIP_DEFAULT_PORT = 5060;

        private static XriSipServer inst;
        private IPEndPoint sipProxy;
        public event SipInviteHandler OnSipInviteReceived;
        public bool IsRunning { get; private set; } 
        
        /// <summary>
        /// Set in Start only when digest is enabled; the Send methods attach an Authorization
        /// header only while this is non-null.
        /// </summary>
        private NetworkCredential credentials;


        public static XriSipServer GetInstance()
        {
            return inst ??  (inst = new XriSipServer());
        }

        public void Start()
        {
            // IsRunning must be true before StartPingWorker runs at the end of this method,
            // because the worker refuses to start otherwise and its loop ends when Stop clears it.
            IsRunning = true;
            // Only the first configured listen port is used, for the listening endpoint here and
            // as the port in the OPTIONS To URI.
            int port = XriConfiguration.GetInstance().SipListenPorts[0].Port;

            IPEndPoint sipEP = new IPEndPoint(IPAddress.Any, port);
            sipCore = new SipCore();

            if (XriConfiguration.GetInstance().SipDigestEnabled)
            {
                credentials = new NetworkCredential(XriConfiguration.GetInstance().SipDigestUsername, XriConfiguration.GetInstance().SipDigestPassword);    
            }
            

            // Registered with the core as its local address on all interfaces, using the same port
            // as the listening endpoint.
            sipCore.LocalAddressPort = new IPDomainPort(IPAddress.Any, XriConfiguration.GetInstance().SipListenPorts[0].Port);

            sipCore.DataReceived += new EventHandler<DataReceivedEventArgs>(sipCore_DataReceived);
            sipCore.DataSent += new EventHandler<DataSentEventArgs>(sipCore_DataSent);
            // Requests are serialised under requestLocker. The cast to dynamic makes the runtime
            // type pick the overload: InviteRequest, CancelRequest, ByeRequest or OptionsRequest
            // get their own handler, and other requests reach the SipRequest overload, which only
            // logs them.
            sipCore.RequestReceived += (sender, args) =>
                                           {

                                               lock (requestLocker)
                                               {
                                                   HandleRequest((dynamic) args.Request);
                                               }
                                              
                                           };
            XriConfiguration.GetInstance().SipResources.ForEach(x =>
            {
                if (x.Type == XriSipResourceType.Line)
                {
                    resourceTab.Add(new XriSipLine(x.Host, x.Port));
                    // Removing before adding keeps a single subscription however many Line
                    // resources the configuration holds, so each new server transaction triggers
                    // the BYE patch once.
                    sipCore.ServerTransactionCreated -= SipCoreOnServerTransactionCreated;
                    sipCore.ServerTransactionCreated += SipCoreOnServerTransactionCreated;
                }

                if (x.Type == XriSipResourceType.Gateway)
                {
                    resourceTab.Add(new XriSipGateway(x.Host, x.Port));
                }
            });
       
            // Listening starts only after every handler is wired and the resource table is filled,
            // so the first request already finds both in place.
            sipCore.StartListening(sipEP, TransportProtocol.Tcp);
            StartPingWorker();
        }

        
        /// <summary>
        /// Patch to match incoming bye with invite
        /// </summary>
        private void SipCoreOnServerTransactionCreated(object sender, TransactionEventArgs args)
        {
            // Only transactions whose original request is a BYE are passed on; the cast to
            // ByeRequest relies on that method check.
            ServerTransaction t = (ServerTransaction) args.Transaction;

            if (t.OriginalRequest.Method == SipMethods.Bye)
            {
                
                ByeRequest bye = (ByeRequest) t.OriginalRequest;

                HandleRequest(bye);
            }
        }

        private void sipCore_DataSent(object sender, DataSentEventArgs e)
        {
            // Raw traffic is logged only when SIP_SVR_RAW is on. Bytes are written as hex with the
            // dashes removed, so bytes 0x0A,0x1B print as 0A1B.
            if (XriDebug.GetInstance()[DebugLvl.SIP_SVR_RAW])
            {
                XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Sip data sent - Destination: {0}  Data: {1}", e.Destination, BitConverter.ToString(e.Data).Replace("-", ""));    
            }
            
        }

        private void sipCore_DataReceived(object sender, DataReceivedEventArgs e)
        {
            if (XriDebug.GetInstance()[DebugLvl.SIP_SVR_RAW])
            {
                XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR_RAW, "Sip data received - Sender: {0}  Local Interface: {1}  Data: {2}", e.Sender, e.LocalInterface, BitConverter.ToString(e.Data.Content).Replace("-", ""));    
            }
            
            
        }

        public void Stop()
        {
            // Clearing IsRunning ends the ping worker's loop after its current sleep; the core is
            // then stopped.
            IsRunning = false; 
            sipCore.Stop();
        }

        /// <summary>
        /// Create a new outbound session.  AT THIS POINT XriConfiguration must know about the Call Agents via SIP!
        /// </summary>
        /// <returns>SipSession created with one of the defined sip resources</returns>
        public XriSipOutboundSession GetOutboundSession()
        {
            // The lock is held across the search, session creation and tracking, so two callers
            // never pick the same free resource between the availability check and SetSipResource.
            lock (resourceTab)
            {
                // The first resource reporting available wins; with none available the method logs
                // and returns null.
                ISipResource resource = resourceTab.FirstOrDefault(x => x.IsAvailable());
                if(resource != null)
                {
                    XriSipOutboundSession session = new XriSipOutboundSession();
                    session.SetSipResource(resource);
                    TrackSession(session);
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Created Outbound Sip Session:{0}", session);        
                    }
                   
                    return session;
                }

                if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Could not find an available resource to create Outbound Sip Session.");        
                }
            }
            
            return null;
        }

        public void TrackSession(SipSession session)
        {
            // Dictionary.Add throws ArgumentException when the Call-ID is already tracked, so each
            // session must be tracked only once.
            lock (activeSessions)
            {
                activeSessions.Add(session.CallId, session);
            }

            // The session removes itself on Shutdown; until then CANCEL and BYE for its Call-ID
            // are routed to it.
            session.OnSessionStateChange += (state, sender) =>
            {
                if(state == SipSessionState.Shutdown)
                {
                    lock (activeSessions)
                    {
                        if(activeSessions.ContainsKey(sender.CallId))
                        {
                            activeSessions.Remove(sender.CallId);
                        }
                    }
                }
            };
        }

        private void HandleRequest(InviteRequest invite)
        {
            // When digest is on and the INVITE lacks a valid, unused credential, a 401 has already
            // been sent and the INVITE is dropped.
            if (CheckAuthorizationNeeded(invite))
            {

                if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Invite received without valid authorization and auth needed. Inivte:{0}", invite.ToString());
                }

                return;
            }
          
            

            lock (activeSessions)
            {
                // An INVITE whose Call-ID already has a tracked session is ignored without any
                // response.
                if (activeSessions.ContainsKey(invite.CallId.CallId))
                {
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Invite is for an active session.  Ignore it. {0}", invite.ToString());
                    }

                    return;

                }    
            }
            

            // When no configured resource matches the sender, the INVITE is declined at once.
            ISipResource resource = FindResource(invite);

            if (resource == null)
            {
                if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "No Sip Resource found for Invite:{0}", invite.From.ToString());     
                }
                
                invite.SendResponse(SipStatusCodes.Decline);
                
                return;
            }

            XriSipInboundSession session = null;

            try
            {
                session = new XriSipInboundSession(invite);

                // SetSipResource returning false declines the call without tracking the session or
                // raising OnSipInviteReceived.
                if (session.SetSipResource(resource))
                {
                    // The provisional response goes out and the session is tracked before
                    // subscribers are told, so a BYE or CANCEL arriving during the event already
                    // finds it.
                    session.Trying();
                    TrackSession(session);

                    if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Accepting SIP invite for call ID:{0} To:{1} From:{2}", invite.CallId, invite.From, invite.To);
                    }
                    
                    OnSipInviteReceived.SafeInvoke(session);   
                         
                }
                else
                {
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Declining SIP call.  No resource found.  Call ID:{0} To:{1} From:{2}", invite.CallId, invite.From, invite.To);
                    }
                    
                    invite.SendResponse(SipStatusCodes.Decline);
                }
            }
            catch(Exception e)
            {
                if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Declining SIP call.  Call ID:{0} To:{1} From:{2} \r\n EXCEPTION:{3}", invite.CallId, invite.From, invite.To, e);
                }
                
                // If the session was built, declining goes through it; if its constructor threw,
                // the INVITE is declined directly.
                if (session != null)
                {
                    session.DeclineCall();
                }
                else
                {
                    invite.SendResponse(SipStatusCodes.Decline);
                }
            }
            
        }

        private ISipResource FindResource(InviteRequest invite)
        {
            // Resources are matched on the first Via header, the one added by the sender of the
            // INVITE, so an INVITE with none cannot be matched.
            if (invite == null || invite.ViaHeaders.Count == 0)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Looking for sip resource by host and possibly port: INVITE HAS NO VIA HEADERS!");
                }
                return null;
            }

            string host = invite.ViaHeaders[0].SentBy.AddressText;
            // A sent-by with no port counts as 5060, so a Via naming a host alone matches, without
            // the license, only a resource on that host at port 5060.
            int port = invite.ViaHeaders[0].SentBy.Port ?? SIP_DEFAULT_PORT;

            ISipResource resource;

            lock (resourceTab)
            {
                // With the XRI_SIP license any resource on the sending host matches whatever its
                // port; otherwise host and port must both equal the resource's.
                if(XriController.GetInstance().LicenseManager.IsLicensed("XRI_SIP"))
                {
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Looking for sip resource host only host = {0}", host);    
                    }
                   
                    resource = resourceTab.FirstOrDefault(x => x.Host == host);  
                }
                else
                {
                    if (XriDebug.GetInstance()[DebugLvl.SIP_SES])
                    {
                        XriDebug.GetInstance().LogLine(DebugLvl.SIP_SES, "Looking for sip resource for host and port = {0}:{1}", host, port);    
                    }
                    
                    resource = resourceTab.FirstOrDefault(x => x.Host == host && x.Port == port);
                }
            }

            return resource;

        }

        private void HandleRequest(CancelRequest cancel)
        {
            SipSession session;

            lock (activeSessions)
            {
                // A CANCEL for an unknown Call-ID is dropped, and no response is sent from here
                // either way.
                if (activeSessions.TryGetValue(cancel.CallId.CallId, out session)) 
                {
                    session.CancelReceived();
                }    
            }
            
        }

        

        private void HandleRequest(ByeRequest bye)
        {
            SipSession session;

            lock (activeSessions)
            {
                // A matching session is told about the BYE, and the BYE is answered with OK
                // whether or not a session was found.
                if (activeSessions.TryGetValue(bye.CallId.CallId, out session))
                {
                    session.ByeReceived();
                }    

                bye.SendResponse(SipStatusCodes.OK);
            }
        }

        private void HandleRequest(OptionsRequest options)
        {
            // After a 401 has been sent for it, the OPTIONS gets no 200.
            if (CheckAuthorizationNeeded(options))
            {
                return; 
            }

            // The 200 response lists OPTIONS, BYE, CANCEL and INVITE as allowed, each in its own
            // Allow header.
            SipResponse response = new SipResponse(options, SipStatusCodes.OK);
            response.AddHeader(new AllowHeaderField(SipMethods.SipOptions));
            response.AddHeader(new AllowHeaderField(SipMethods.Bye));
            response.AddHeader(new AllowHeaderField(SipMethods.Cancel));
            response.AddHeader(new AllowHeaderField(SipMethods.Invite));

            Send(response);
        }

        private void HandleRequest(SipRequest request)
        {
            if (XriDebug.GetInstance()[DebugLvl.SIP_SVR])
            {
                XriDebug.GetInstance().LogLine(DebugLvl.SIP_SVR, "Unhandled Request:{0}", request);    
            }
            
        }

        private bool CheckAuthorizationNeeded(SipRequest request)
        {
            // With digest disabled every request passes and false is returned. Otherwise it
            // returns false only for a header that passes every test below; else it sends a 401
            // with a new nonce and returns true, so callers must stop processing.
            if (XriConfiguration.GetInstance().SipDigestEnabled)
            {
                foreach (AuthorizationHeaderField auth in request.AuthorizationHeaders)
                {
                    bool matchesExpected = true;

                    // A header passes only if its realm equals the configured realm, it names MD5,
                    // its response equals one computed from its own realm and nonce, the request
                    // and the configured credentials, and its nonce is still in issuedNonces.
                    matchesExpected &= auth.Realm == XriConfiguration.GetInstance().SipDigestRealm;
                    matchesExpected &= auth.Algorithm == "MD5";

                    HttpDigestChallengeData data = new HttpDigestChallengeData(new WwwAuthenticateHeaderField()
                    {
                        Realm = auth.Realm,
                        Nonce = auth.Nonce,
                        Algorithm = "MD5"
                    }, request);

                    if (matchesExpected)
                    {
                        // The expected response is computed only after realm and algorithm match,
                        // so headers for another realm never reach the comparison.
                        matchesExpected &= auth.Response == HttpDigestAuthenticator.CreateResponse(data, credentials);
                    }

                    // A nonce this server issued counts once, so a replayed header is challenged again.
                    if (matchesExpected)
                    {
                        lock (issuedNonces)
                        {
                            if (issuedNonces.Remove(auth.Nonce))
                            {
                                return false;
                            }
                        }
                    }
                }

                // Each challenge issues a fresh nonce and records it, so the client's retry must
                // carry it.
                string nonce = HttpDigestAuthenticator.CreateNonce();
                lock (issuedNonces)
                {
                    issuedNonces.Add(nonce);
                }
                SipResponse response = new SipResponse(request, SipStatusCodes.Unauthorized);
                response.WwwAuthenticateHeaders.Add(new WwwAuthenticateHeaderField()
                {
                    Realm = XriConfiguration.GetInstance().SipDigestRealm, 
                    Nonce = nonce,
                    Algorithm = "MD5"
                });
                
                Send(response);

                return true;
                   
            }
            return false;
        }

        public void Send(SipRequest message)
        {
            // Credentials are attached only when the request has no Authorization header yet, so a
            // header the caller set is kept.
            if (credentials != null && message.AuthorizationHeaders.Count == 0)
            {
                message.AuthorizationHeaders.Add(new AuthorizationHeaderField(
                        new WwwAuthenticateHeaderField(),
                        message,
                        credentials));
            }

            sipCore.SendRequest(message);
        }

        

        public void Send(SipRequest message, Dialog dialog)
        {
            if (credentials != null && message.AuthorizationHeaders.Count == 0)
            {
                message.AuthorizationHeaders.Add(new AuthorizationHeaderField(
                        new WwwAuthenticateHeaderField(),
                        message,
                        credentials));
            }
            // Same credential rule as the single-argument Send, with the request sent within the
            // given dialog.
            sipCore.SendRequest(message, dialog);
        }

        public void Send(SipResponse message)
        {
            // Responses go out without Authorization headers.
            sipCore.SendResponse(message);
        }

        

        public void SendDirect(SipRequest byeRequest, ISipResource sipResource)
        {
            if (credentials != null && byeRequest.AuthorizationHeaders.Count == 0)
            {
                byeRequest.AuthorizationHeaders.Add(new AuthorizationHeaderField(
                        new WwwAuthenticateHeaderField(),
                        byeRequest,
                        credentials));
            }

            // The request goes straight to the resource's endpoint address and configured port
            // over TCP.
            sipCore.SendRequestDirect(byeRequest, new DestinationTuple(sipResource.SipEndPoint.Address, sipResource.Port, TransportProtocol.Tcp));
        }

        public List<ISipResource> GetAllSipGateways()
        {
            lock (resourceTab)
            {
                // Returns a copy, so callers can iterate it without holding the lock while Start
                // or other threads use the table.
                return new List<ISipResource>(resourceTab);
            }
        }

        public ISipResource GetAvailableSipGateway()
        {
            lock (resourceTab)
            {
                // The first resource reporting available, or null when none is.
                return resourceTab.FirstOrDefault(x => x.IsAvailable());    
            }
            
        }

        public ISipResource FindSipGateway(string host, int port)
        {
            lock (resourceTab)
            {
                // Needs an exact host string and port match; the first such entry wins.
                return resourceTab.FirstOrDefault(x => x.Host.Equals(host) && x.Port == port);
            }
        }

        private void StartPingWorker()
        {
            if(IsRunning)
            {
                ThreadStart pingWorker = new ThreadStart(() =>
                {
                    
                    // The resource list is copied once when the worker starts, so resources added
                    // to the table later are not pinged.
                    LinkedList<ISipResource> pingResources = new LinkedList<ISipResource>();

                    lock (resourceTab)
                    {
                        resourceTab.ForEach(x => pingResources.AddLast(x));
                        
                    }                    

                    // number of pings we've missed so trigger offline state after offline threshold
                    Dictionary<ISipResource, int> missedPingCounts = new Dictionary<ISipResource, int>();
                    foreach(ISipResource r in resourceTab)
                    {
                        missedPingCounts.Add(r, 0);
                    }

                    
                    // Each round pings every eligible resource and then sleeps, so one round can
                    // take longer than five seconds if pings time out.
                    while (IsRunning)
                    {
                        if (pingResources.Count > 0)
                        {
                            // iterate over sip resources that are reporting online but not in a call and those offline
                            IEnumerable<ISipResource> resources = pingResources.Where(x => (x.IsOnline && x.IsIncall() == false || x.IsOnline == false));
                            foreach (ISipResource sipResource in resources)
                            {
                                try
                                {
                                    // send ICMP ping to see if the resource is actuall there
                                    using Ping raw = new Ping();
                                    // The ICMP ping waits at most 500 ms for a reply.
                                    PingReply reply = raw.Send(sipResource.SipEndPoint.Address, 500);
                                    if (reply != null && reply.Status == IPStatus.Success)
                                    {
                                        if (XriDebug.GetInstance()[DebugLvl.XRI_SIP_RESOURCE])
                                        {
                                            XriDebug.GetInstance().LogLine(DebugLvl.XRI_SIP_RESOURCE, "SipResource ICMP Ping:{0}:{1} - {2}", reply.Status.ToString(), reply.RoundtripTime.ToString(), sipResource.ToString());
                                        }

                                        // Any success clears the count, so offline needs three
                                        // consecutive failures.
                                        missedPingCounts[sipResource] = 0; // reset the missed ping counter

                                        // send proper options request after the ICMP test was successful

                                        SipUri from = new SipUri(string.Format("sip:{0}@{1}:{2}", "info", sipResource.SipEndPoint.Address, sipResource.Port));
                                        SipUri to = new SipUri(string.Format("sip:{0}@{1}:{2}", "xri", "xri", XriConfiguration.GetInstance().SipListenPorts[0].Port.ToString()));
                                        

                                        OptionsRequest optionRequest = OptionsRequest.CreateOptionsRequest(from, to);

                                        ISipResource resource = sipResource;
                                        // The local copy is what the expiry and response handlers
                                        // capture to set the online state.
                                        optionRequest.MessageExpired += (sender, args) =>
                                        {
                                            if (XriDebug.GetInstance()[DebugLvl.XRI_SIP_RESOURCE])
                                            {
                                                XriDebug.GetInstance().LogLine(DebugLvl.XRI_SIP_RESOURCE, "Resource offline OPTIONS request expired : {0}", resource.ToString());
                                            }
                                            

                                            // An unanswered OPTIONS marks the resource offline
                                            // straight away, without the three-miss rule used for
                                            // ICMP.
                                            resource.IsOnline = false;
                                        };

                                        optionRequest.ResponseReceived += (sender, args) =>
                                        {
                                            if (XriDebug.GetInstance()[DebugLvl.XRI_SIP_RESOURCE])
                                            {
                                                XriDebug.GetInstance().LogLine(DebugLvl.XRI_SIP_RESOURCE, "Resource online OPTIONS request returned : {0}", sipResource.ToString());
                                            }
                                            
                                            // A response of any kind to the OPTIONS marks the
                                            // resource online, which also brings an offline
                                            // resource back.
                                            resource.IsOnline = true;
                                            
                                        };
                                        Send(optionRequest);
                                    }
                                    else
                                    {
                                        // Misses accumulate across rounds: failing in three rounds
                                        // in a row gives counts 1, 2 and 3, and the third sets the
                                        // resource offline.
                                        int missedPings = missedPingCounts[sipResource] + 1;
                                        missedPingCounts[sipResource] = missedPings;

                                        if (missedPings >= MISSED_ICMP_PING_THRESHOLD)
                                        {

                                            if (XriDebug.GetInstance()[DebugLvl.XRI_SIP_RESOURCE])
                                            {
                                                XriDebug.GetInstance().LogLine(DebugLvl.XRI_SIP_RESOURCE, "Setting resource to offline due to missed pings.");
                                            }
                                            

                                            sipResource.IsOnline = false;
                                        }

                                    }

                                }
                                catch (PingException e)
                                {
                                    // A PingException leaves the miss count unchanged, so such
                                    // errors never push a resource offline by themselves.
                                    if (XriDebug.GetInstance()[DebugLvl.XRI_SIP_RESOURCE] || XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                                    {
                                        XriDebug.GetInstance().LogLine(DebugLvl.XRI_SIP_RESOURCE, "Could not ICMP ping resource. {0} \r\n {1}", sipResource.ToString(), e);
                                        XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Could not ICMP ping resource. {0} \r\n {1}", sipResource.ToString(), e);
                                    }
                                    
                                }
                                catch (Exception e)
                                {
                                    if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                                    {
                                        XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Could not options ping resource. {0} \r\n {1}", sipResource.ToString(), e);
                                    }
                                    
                                }

                            }
                        }

                        Thread.Sleep(PING_TIMER_MS);
                    }

                });

                // As a background thread it does not keep the process alive after the foreground
                // threads end.
                new Thread(pingWorker){IsBackground = true}.Start();
            }
            else
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Could not start the SIP ping worker as we're not in the running state.");
                }
                
            }

        }


    }
}
