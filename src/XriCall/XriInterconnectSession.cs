/*
 * Runs the interconnect part of a call that links a SIP session to one or more XRC sites through a
 * streaming server, and leaves call-type details to subclasses through abstract hooks. A subclass
 * starts the streaming server setup and the XRC call requests. Replies come back through
 * transaction callbacks (OnStreamingServerResponse, OnXrcResponse) and through site messages that
 * each watched site in siteList forwards to HandleXrcMessage. An XRC reply of Incall adds the site
 * as a streaming server target at once, while Pending parks the site in pendingSiteList until a
 * later net call response arrives. A timer callback, OnSessionTimer, reads the InterconnectState
 * in IctState and its elapsed time to enforce timeouts, ring the phone and end the call for states
 * that handlers on other threads set. The end paths go through Shutdown, whose DoShutdown uses
 * lockShutdown and a State check so that only one request does the teardown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using Konnetic.Common;
using TridentCommon.Threading;
using TalleNia.Util;
using TalleNia.Xrc.Site;
using TalleNia.Xrc.TrustedConnection;
using TalleNia.Xrc.TrustedConnection.Messages;
using static TalleNia.Xrc.TrustedConnection.XrcTrustedNetServer;
using TalleNia.XriPipes;
using TalleNia.XriPipes.Messages;
using static TalleNia.XriPipes.XriNamedPipeServer;
using TalleNia.XriSip;
using XriConfigurationLib;
using XriConfigurationLib.Logging;
using XriConfigurationLib.Logging.EventLogs;
using TalleNia.XmlLogger;

namespace TalleNia.XriCall
{
    /// <summary>
    /// Streaming server events for this call arrive in OnStreamingServerMessage. Two state values
    /// run side by side: State is the session-wide XriSessionState from the base class, and
    /// IctState is the interconnect step with its own elapsed time. OnSessionTimer acts on IctState
    /// only while State is Incall.
    /// </summary>
    public abstract class XriInterconnectSession : XriSession , IStreamingServerUser
    {
        #region Members
        /// <summary>
        /// Limit on the time IctState may stay at WaitingForStreamingServerReply before
        /// CheckStreamingServerTimeout ends the call with ProtocolError.
        /// </summary>
        private const int XRI_STREAMING_SERVER_TIMEOUT_MS = 5000;
        /// <summary>
        /// Limit for WaitingForXrcSiteReply, checked by CheckXrcTimeout; reaching it plays the
        /// no-answer prompt and ends the call with ProtocolError.
        /// </summary>
        private const int XRI_XRC_CALLSETUP_TIMEOUT_MS = 5000;
        private const int RING_INDICATION_INTERVAL_MS = 3000;
        /// <summary>
        /// Time allowed in WaitingForPhoneNumber before the timer ends the call as CompletedCall.
        /// </summary>
        public const int RADIO_DIAL_TIMEOUT_MS = 2500;
        /// <summary>
        /// Time allowed in WaitingForSipOK, 120000 ms or two minutes, before the outbound SIP
        /// request is cancelled and the call ends.
        /// </summary>
        public const int SIP_OK_TIMEOUT_MS = 120000;
        /// <summary>
        /// Warnings start this many milliseconds before a limit. With MaxCallTimeMs of 60000 the
        /// call-time warning window opens at 50000, and with InboundRingTimeoutMs of 30000 the ring
        /// warning window opens at 20000.
        /// </summary>
        private const int OFFSET_TO_PLAY_EXPIRED_WARNING_MS = 10000;
        /// <summary>
        /// Minimum gap between repeated call-time warnings; it is compared against
        /// lastExpiredPlaytime, not against a separate timer.
        /// </summary>
        private const int EXPIRED_WARNING_INTERVAL_MS = 2500;
        protected TalleNia.Xrc.Site.XrcSite xrcSite;    
        /// <summary>
        /// Both constructors set this. Every log line and the SIP checks in BlockPlayWave,
        /// RingPhone and DoShutdown dereference it, so it must not be null.
        /// </summary>
        protected TalleNia.XriSip.SipSession XriSipSession = null;
        public string Dialed = string.Empty;
        /// <summary>
        /// Interconnect step plus its elapsed time. The timeout checks compare
        /// IctState.Milliseconds against their limits, and handlers on other threads change Value
        /// to hand work to OnSessionTimer.
        /// </summary>
        protected StateStopwatch<InterconnectState> IctState = new StateStopwatch<InterconnectState>(InterconnectState.Idle);
        public List<string> OverDialed = new List<string>();
        /// <summary>
        /// Sites that answered a call request with Pending. The net call response handler acts only
        /// on replies from a site in this list. Every access locks the list itself.
        /// </summary>
        protected List<XrcSite> pendingSiteList = new List<XrcSite>();
        /// <summary>
        /// Measures the time since the last RingPhone call. RingPhone resets and restarts it, and
        /// OnSessionTimer rings again once it reaches InboundRingIntervalMs.
        /// </summary>
        protected Stopwatch ringTimer = new Stopwatch();
        /// <summary>
        /// IctState.Milliseconds at which the last call-time warning played. Because it starts at
        /// 0, the first warning plays on the first tick inside the warning window.
        /// </summary>
        private long lastExpiredPlaytime = 0;
      
        /// <summary>
        /// Sites taking part in the call. While a site is watched, HandleXrcMessage is attached to
        /// its OnTcMessage. AddToSiteList and RemoveFromSiteList change membership and subscription
        /// together, and every access after construction locks the collection itself.
        /// </summary>
        protected readonly ICollection<XrcSite> siteList = new LinkedList<XrcSite>();
        /// <summary>
        /// The unit this call targets. Together with unitType it is matched against the target of
        /// each XRC message before the message is acted on.
        /// </summary>
        public readonly int UnitId;
      
        private readonly XriConfigurationLib.UnitType unitType;
        /// <summary>
        /// DoShutdown and DoOnLastSiteLeftCall both take this through a TryLock. A thread that does
        /// not get it does nothing.
        /// </summary>
        private LockWrapper<object> lockShutdown = new LockWrapper<object>("XriInterconnectSession_lockShutdown");
        /// <summary>
        /// Makes the WaitingForXrcSiteReply check and the OnFirstXrcSiteReplyReceived hook a single
        /// step, shared by OnXrcResponse and the net call response handler.
        /// </summary>
        private object onXrcSiteReplyReceivedLock = new object();
        private bool isCallTimeExpiredWarningSent;
        /// <summary>
        /// Set once the ring-timeout warning has played. OnSessionTimer clears it when the time is
        /// outside the warning window, so the warning plays once per window.
        /// </summary>
        private bool isDialTimeExpiredWarningSent;
        /// <summary>
        /// Set true in OnStreamingServerResponse when the setup reply passes.
        /// </summary>
        protected bool isStreamingServerCreated = false;
        #endregion

        #region Constructor
        /// <summary>
        /// Outbound call with one site and the outgoing IPSC port already assigned. Subscribing to
        /// the site is the last step, so site messages arrive only after the ports and the unit are
        /// set.
        /// </summary>
        protected XriInterconnectSession(TalleNia.XriSip.XriSipOutboundSession xriSipOutboundSession, int sourceId, int unitId, XriConfigurationLib.UnitType unitType, XrcSite xrcSite, int assignedIpscOutPort)
        {
            this.XriSipSession = xriSipOutboundSession;
            this.AssignedSourceId = sourceId;
            this.UnitId = unitId;
            this.unitType = unitType;
            this.siteList.Add(xrcSite);
            this.AssignedIpscOutUdpPort = assignedIpscOutPort;
            this.WatchSiteMessages();
        }

        /// <summary>
        /// Inbound call. The unit comes from the SIP session's TargetId and the outgoing PCM port
        /// from its OutMediaEndPoint. The caller's list is copied into siteList, so later changes
        /// to either list do not affect the other.
        /// </summary>
        protected XriInterconnectSession(TalleNia.XriSip.XriSipInboundSession xriSipInboundSession, int sourceId, XriConfigurationLib.UnitType unitType, List<XrcSite> siteList, int pcmInUdpPort, int ipscInUdpPort) 
        {
            this.XriSipSession = xriSipInboundSession;
            this.AssignedSourceId = sourceId;
            this.unitType = unitType;
            siteList.ForEach(this.siteList.Add);
            this.AssignedPcmInUdpPort = pcmInUdpPort;
            this.AssignedIpscInUdpPort = ipscInUdpPort;
            this.AssignedPcmOutUdpPort = xriSipInboundSession.OutMediaEndPoint.Port;
            this.UnitId = xriSipInboundSession.TargetId;
            this.WatchSiteMessages();
        }

        /// <summary>
        /// Inbound call whose PCM and IPSC input ports are not yet known; both start at 0.
        /// </summary>
        protected XriInterconnectSession(TalleNia.XriSip.XriSipInboundSession xriSipInboundSession, int sourceId, XriConfigurationLib.UnitType unitType, List<XrcSite> siteList)
            : this(xriSipInboundSession, sourceId, unitType, siteList, 0, 0)
        {
        }

        /// <summary>
        /// Inbound call with a single site.
        /// </summary>
        protected XriInterconnectSession(TalleNia.XriSip.XriSipInboundSession xriSipInboundSession, int sourceId, XriConfigurationLib.UnitType unitType, XrcSite site)
            : this(xriSipInboundSession, sourceId, unitType, new List<XrcSite> { site })
        {
        }
        #endregion

        public int AssignedIpscInUdpPort { get; set; }
        public int AssignedSourceId { get; set; }
        public int AssignedPcmInUdpPort { get; set; }
        public int AssignedPcmOutUdpPort { get; set; }
        public int AssignedIpscOutUdpPort { get; set; }
        public string Line { get; set; }

        #region IStreamingServerUser Members
         /// <summary>
         /// The events XSS_EVT_ERR_ROUT_TX and XSS_EVT_ERR_SEND_AUDIO end the call at once as a
         /// completed call. The shutdown is spawned, so this callback returns without waiting.
         /// Every other message, including other event types, goes to the subclass.
         /// </summary>
         public void OnStreamingServerMessage(XriStreamingServerMessage msg)
        {
            if (msg is XssEventBase)
            {
                if (msg.OpCode == XssEventBase.XSS_EVT_ERR_ROUT_TX ||
                    msg.OpCode == XssEventBase.XSS_EVT_ERR_SEND_AUDIO)
                {
                    if (debug[DebugLvl.XRI_CLP])
                    {
                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "SS Lost audio.  Call over.");
                    }
                    Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall, true);
                    return;
                }
            }
            ProcessStreamingServerMessage(msg);
        }
        #endregion
      
        #region Streaming server setup

        protected abstract void ProcessStreamingServerMessage(XriStreamingServerMessage msg);

        protected abstract XssSetupRequest GetStreamingServerSetupRequest();

         /// <summary>
         /// Starts the streaming server setup. The response handler is attached before Send so that
         /// a fast reply is not missed. IctState moves to WaitingForStreamingServerReply, so the
         /// timer applies the 5000 ms limit if no reply comes.
         /// </summary>
         protected void SendStreamingServerRequest()
        {
            XriNpsTransaction trans = XriSession.controller.GetStreamingServerTransaction();
            trans.OnStateChange += OnStreamingServerResponse;
            var setupRequest = GetStreamingServerSetupRequest();
            IctState.Value = InterconnectState.WaitingForStreamingServerReply;
            if (debug[DebugLvl.XRI_CLP]) 
            {
                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "Sending Streaming Server Setup Request: {0}", setupRequest.ToString());
            }
            trans.Send( setupRequest);
        }

        /// <summary>
        /// Handles the one final result of the setup transaction and detaches itself first, so it
        /// runs once per request. Success requires a Done transaction whose reply has the
        /// XSS_ACK_PCMTOIPSC_SETUP opcode, is an XssSetupPcmToIpscResp and carries XSS_RESULT_PASS.
        /// </summary>
        private void OnStreamingServerResponse(TransactionState state, XriNpsTransaction sender)
        {
            bool isStreamingServerSetupSuccessful = false;
            sender.OnStateChange -= OnStreamingServerResponse;
            switch (state)
            {
                case TransactionState.Done:
                    if (sender.Received.OpCode == XssMessageOpCode.XSS_ACK_PCMTOIPSC_SETUP)
                    {
                        var reply = sender.Received as XssSetupPcmToIpscResp;
                        if (reply != null)
                        {
                            if (reply.Result == XssMessageConstants.XSS_RESULT_PASS)
                            {
                                // Storing the id lets PlayWave, the XssAddTarget requests and
                                // DoShutdown's teardown address this server.
                                StreamingServerId = reply.ServerId;
                                isStreamingServerSetupSuccessful = isStreamingServerCreated = true;
                                // DoShutdown sends XssTeardown only when StreamingServerId is set.
                                // A shutdown that ran before this reply arrived therefore left the
                                // new server in place, so it is torn down here instead.
                                if (State == XriSessionState.Shutdown)
                                {
                                    //lost the race.  Better tear-it down.
                                    if (debug[DebugLvl.XRI_CLP])
                                    {
                                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "Streaming server setup was successful but session already shutdown.  Ending session.");
                                    }
                                    XriSession.controller.StreamingServerSend(new XssTeardown(StreamingServerId));
                                }
                            }
                            else
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "Streaming server setup was not successful.");
                                }
                            }
                        }
                    }
                    break;
                // No StreamingServerId was stored on this path, so no teardown is sent.
                case TransactionState.Timeout:
                    if (debug[DebugLvl.XRI_CLP])
                    {
                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Streaming Server Request failed.  Timeout");
                    }
                    this.Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.ProtocolError);
                    break;
            }

            // Anything other than a passing reply, including a timeout, a wrong opcode or an
            // exception from the subclass hook, ends the call, and a session that has already shut
            // down skips the hook. After a timeout this is a second Shutdown request. DoShutdown's
            // lock and state check let only one of them take effect.
            if (!isStreamingServerSetupSuccessful || State == XriSessionState.Shutdown || !this.CallOnStreamingServerSetupSuccessful())
            {
                this.Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.ProtocolError);
            }
        }

        /// <summary>
        /// Runs the subclass hook and turns any exception into false. The caller then ends the call
        /// with ProtocolError, and the exception does not escape the transaction callback.
        /// </summary>
        private bool CallOnStreamingServerSetupSuccessful()
        {
            var result = false;
            try
            {
                OnStreamingServerSetupSuccessful();
                result = true;
            }
            catch (Exception ex)
            {
                if (XriSession.debug[DebugLvl.XRI_ERR])
                {
                    XriSession.debug.LogLine(DebugLvl.XRI_ERR, "Error calling OnStreamingServerSetupSuccessful. {0}", ex);
                }
            }
            return result;
        }
        protected abstract void OnStreamingServerSetupSuccessful();

        /// <summary>
        /// Called under onXrcSiteReplyReceivedLock, and only while IctState is
        /// WaitingForXrcSiteReply, when a site answers Incall through OnXrcResponse or the net call
        /// response handler.
        /// </summary>
        protected abstract void OnFirstXrcSiteReplyReceived();
        #endregion

        #region SIP Management
        /// <summary>
        /// Setting Shutdown also detaches HandleXrcMessage from every site in siteList, so no site
        /// message reaches a finished session. The sites stay in the list.
        /// </summary>
        public override XriSessionState State
        {
            get
            {
                return base.State;
            }
            set
            {
                base.State = value;
                switch (value)
                {
                    case XriSessionState.Shutdown:
                        this.UnwatchSiteMessages();
                        break;
                }
            }
        }

        /// <summary>
        /// Reaching Incall on the SIP side runs the subclass hook. A SIP shutdown while this
        /// session is still live ends the call as completed, on a spawned task so the SIP callback
        /// is not blocked. DoShutdown detaches this handler before it forces the SIP state, so the
        /// session's own SIP shutdown does not come back here.
        /// </summary>
        protected void OnXriSipSessionStateChange(SipSessionState state, SipSession sender)
        {
            // Handle called
            if (state == SipSessionState.Incall)
            {
                OnSipSessionSetupSuccessful();
            }
            // Handle Call End by other party
            else if (state == SipSessionState.Shutdown  && State != XriSessionState.Shutdown)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                   debug.LogClpLine(XriSipSession.CallId, CallId, XriCallType.Outgoing, "SIP shutdown.  Shutting down the call.");
                }
                Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall, true);
            }
        }

        protected abstract void OnSipSessionSetupSuccessful();
        #endregion

        #region Site watcher

        /// <summary>
        /// Attaches HandleXrcMessage to each site currently in siteList. It does not check for an
        /// existing subscription; AddToSiteList checks membership first.
        /// </summary>
        public void WatchSiteMessages()
        {
            lock (siteList)
            {
                foreach (var site in siteList)
                {
                    site.OnTcMessage += HandleXrcMessage;
                }
            }
        }

        /// <summary>
        /// Adds a site and subscribes to it in one locked step. A site already in the list is left
        /// as it is, so this path never subscribes it twice.
        /// </summary>
        protected void AddToSiteList(XrcSite site)
        {
            lock (siteList)
            {
                if (!siteList.Contains(site))
                {
                    siteList.Add(site);
                    site.OnTcMessage += HandleXrcMessage;
                }
            }
        }

        /// <summary>
        /// Detaches from every site but keeps them in siteList; the State setter calls this on
        /// Shutdown.
        /// </summary>
        public void UnwatchSiteMessages()
        {
            lock (siteList)
            {
                foreach (var site in siteList)
                {
                    site.OnTcMessage -= HandleXrcMessage;
                }
            }
        }
        #endregion
       #region Audio / Dial Prompt Management

        /// <summary>
        /// Blocking prompts play only while the SIP session is Incall. Otherwise the request is
        /// dropped after the SIP state is logged. DoShutdown depends on this, so it plays the
        /// goodbye prompt before it shuts the SIP session down.
        /// </summary>
        public override void BlockPlayWave(uint waveId)
        {
            if (debug[DebugLvl.XRI_CLP]) 
            {
                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "this.XriSipSession.State : {0}", this.XriSipSession.State);
            }
            if (XriSipSession.State == SipSessionState.Incall)
            {
                base.BlockPlayWave(waveId);
            }
        }

        /// <summary>
        /// Sends each wave toward the radio without waiting, in list order.
        /// </summary>
        protected void PlayWave(List<uint> waveList)
        {
            foreach (var id in waveList)
            {
                this.PlayWave(id, XriMessageConstants.RADIO_DIR);
            }
        }

        /// <summary>
        /// Non-blocking play: builds a play request for the wave and sends it to this call's
        /// streaming server. Until setup passes, StreamingServerId is null and the request is
        /// skipped, so early prompts are lost rather than queued.
        /// </summary>
        protected void PlayWave(uint waveId, uint waveDirection = XriMessageConstants.RADIO_DIR)
        {
            if (StreamingServerId != null)
            {
                var request = XssBasePlayWave.Create(waveId);
                request.ServerId = StreamingServerId;
                request.PlayDirection = waveDirection;
                XriSession.controller.StreamingServerSend(request);
            }
        }

        /// <summary>
        /// Plays each wave in list order. Each one blocks, and each one is subject to the SIP
        /// Incall check in the override.
        /// </summary>
        public void BlockPlayWave(List<uint> waveList)
        {
            foreach (var id in waveList)
            {
                this.BlockPlayWave(id);
            }
        }
        #endregion

        #region State machine

        /// <summary>
        /// Timer callback that drives the interconnect state machine, and only while the session
        /// State is Incall. Handlers on transaction and site threads only set IctState.Value, and
        /// the matching case here plays the prompts and ends the call. Shutdown is called with
        /// spawn false, so the teardown runs on the timer thread right after the blocking prompts.
        /// </summary>
        protected override void OnSessionTimer(object sender, ElapsedEventArgs args)
        {
            this.IctState.TouchStoredElapsedTime();           
            if (State == XriSessionState.Incall)
            {
                switch (this.IctState.Value)
                {
                    case InterconnectState.Idle:
                        break;

                    // The net call disconnect handler sets this after the last site leaves.
                    // Handling it here synchronously covers the case where the spawned
                    // OnLastSiteLeftCall has not run yet, and the lock and State check let only
                    // one shutdown happen.
                    case InterconnectState.LastSiteLeftCall:
                        OnLastSiteLeftCall(false);
                        break;

                    // OnXrcResponse sets this when a site denies permission. The prompts play here
                    // on the timer thread rather than inside the XRC callback.
                    case InterconnectState.NoPermission:
                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "No Permission");
                        }
                        this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_NO_ANSWER_OUTBOUND);                 
                        this.BlockPlayWave(XriMessageConstants.BEEP_ERROR);
                        this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.RadioUnavailable, false);
                        break;
                        
                    // Set when the last site disconnects while the unit is still being rung.
                    case InterconnectState.RadioDidNotAnswer:
                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "Radio did not answer.");
                        }
                        this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_NO_ANSWER_OUTBOUND);
                        this.BlockPlayWave(XriMessageConstants.BEEP_ERROR);
                        this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.RadioUnavailable, false);
                        break;

                    // After the error beep the call ends as completed, not as an error.
                    case InterconnectState.DtmfShutdownSequenceDetected:
                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Outgoing, "Shutting down call due to user DTMF shutdown sequence.");
                        }
                        this.BlockPlayWave(XriMessageConstants.BEEP_ERROR);
                        this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall, false);
                        break;

                    // Call-time limit, applied only for subclasses that return true from
                    // IsCallTimeLimited. With MaxCallTimeMs of 60000, ticks from 50000 ms play a
                    // warning toward both sides when at least 2500 ms have passed since the last
                    // one, so at 50000, 52500, 55000 and 57500 with a fine enough tick. At 60000
                    // the timeout prompt plays and the call ends with CallTimeout.
                    case InterconnectState.Incall:
                        if (IsCallTimeLimited())
                        {
                            if (this.IctState.Milliseconds >= XriConfiguration.GetInstance().MaxCallTimeMs)
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {    
                                    debug.LogClpLine( this.XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ending call due to max call timeout call ms now {0}", this.IctState.Milliseconds);
                                }
                                this.BlockPlayWave(XriMessageConstants.WAVE_CALL_TIMEOUT);
                                this.Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.CallTimeout, false);
                            }
                            else if (this.IctState.Milliseconds >= XriConfiguration.GetInstance().MaxCallTimeMs - OFFSET_TO_PLAY_EXPIRED_WARNING_MS 
                                    && this.IctState.Milliseconds - lastExpiredPlaytime  >= EXPIRED_WARNING_INTERVAL_MS)
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Playing end call warning.");
                                }
                                this.lastExpiredPlaytime = this.IctState.Milliseconds;
                                this.PlayWave(XriMessageConstants.WAVE_CALL_TIME_EXPIRED, XriStreamingServerMessage.WAV_DIR_BOTH);
                            }
                        }
                        break;

                    // Ring loop for a unit that has not answered. The branches are checked in
                    // order: ring timeout first, then a due ring, then the one-time warning, so on
                    // a tick where a ring is due the warning waits for a later tick. With
                    // InboundRingTimeoutMs of 30000, the answer-expired prompt plays once from
                    // 20000 ms, and at 30000 the call ends as RadioUnavailable.
                    case InterconnectState.WaitingForUserAnswer:
                        if (this.IctState.Milliseconds >= XriConfiguration.GetInstance().InboundRingTimeoutMs)
                        {
                            if (debug[DebugLvl.XRI_CLP])
                            {
                                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ending call due to inbound ring timeout.");
                            }
                            this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_NO_ANSWER_OUTBOUND);
                            this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.RadioUnavailable, false);
                        }
                        else if (this.ringTimer.ElapsedMilliseconds >= XriConfiguration.GetInstance().InboundRingIntervalMs)
                        {
                            if (debug[DebugLvl.XRI_CLP])
                            {
                                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Sending ring tone");
                                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, string.Format("ringTimer.ElapsedMilliseconds : {0}, XriConfiguration.GetInstance().InboundRingIntervalMs : {1}"
                                    , this.ringTimer.ElapsedMilliseconds, XriConfiguration.GetInstance().InboundRingIntervalMs));
                            }
                            this.RingPhone();
                        }
                        else if (this.IctState.Milliseconds >= XriConfiguration.GetInstance().InboundRingTimeoutMs - OFFSET_TO_PLAY_EXPIRED_WARNING_MS)
                        {
                            if (isDialTimeExpiredWarningSent == false)
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Sending dial time expired warning.");
                                }
                                isDialTimeExpiredWarningSent = true;
                                this.PlayWave(XriMessageConstants.WAVE_RADIO_ANSWER_EXPIRED, XriMessageConstants.RADIO_DIR);
                            }
                        }
                        else
                        {
                            // Outside the warning window the flag is cleared, so entering the
                            // window again plays the warning again.
                            isDialTimeExpiredWarningSent = false;
                        }
                        break;

                    // Both waits below call their checks with spawn false, so a timeout ends the
                    // call on the timer thread.
                    case InterconnectState.WaitingForStreamingServerReply:
                        CheckStreamingServerTimeout(false);
                        break;

                    case InterconnectState.WaitingForXrcSiteReply:
                        this.CheckXrcTimeout(false);
                        break;
                   
                    // A dial that does not complete within RADIO_DIAL_TIMEOUT_MS (2500 ms) ends
                    // the call as completed, with no prompt.
                    case InterconnectState.WaitingForPhoneNumber:
                        if (this.IctState.Milliseconds >= XriInterconnectSession.RADIO_DIAL_TIMEOUT_MS)
                        {
                            if (debug[DebugLvl.XRI_CLP])
                            {
                                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ending call due to dial timeout.");
                            }
                            this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall, false);
                        }
                        break;
                    // HandleRegistration and HandleDeregistration set this for a console set unit.
                    case InterconnectState.RadioRoamed:
                        this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_NO_ANSWER_OUTBOUND);
                        this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.RadioUnavailable, false);
                        break;
                    case InterconnectState.WaitingForSipOK:
                        this.CheckOutboundSipOkTimeout(false);
                        break;
                    // No prompt plays for this state; the call ends with ProtocolError.
                    case InterconnectState.InformXrcNoResources:
                        this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.ProtocolError, false);
                        break;
                    // These states, and any value not listed, take no action on the timer.
                    case InterconnectState.InformSipNoSu:
                        break;                  
                    case InterconnectState.InformSipNoGroup:
                        break;
                    case InterconnectState.InformSipNoStreamingResources:
                        break;
                    case InterconnectState.StreamingServerTimeout:
                        break;      
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Checks the state as well as the time, so a call in any other state does nothing. After
        /// 120000 ms with no SIP OK, the outbound request is cancelled before the session shuts
        /// down. The cast requires an XriSipOutboundSession and throws for any other session.
        /// </summary>
        private void CheckOutboundSipOkTimeout(bool spawn)
        {
            if (this.IctState.Value == InterconnectState.WaitingForSipOK && this.IctState.Milliseconds >= SIP_OK_TIMEOUT_MS)
            {
                ((TalleNia.XriSip.XriSipOutboundSession)this.XriSipSession).Cancel();
                Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.ProtocolError, spawn);
            }
        }

        /// <summary>
        /// The default is no call-time limit. A subclass that returns true turns on the warning and
        /// MaxCallTimeMs checks in the Incall case of OnSessionTimer.
        /// </summary>
        protected virtual bool IsCallTimeLimited()
        {
            return false;
        }

        #region Streaming server
        /// <summary>
        /// Ends the call with ProtocolError once 5000 ms have passed. It does not check IctState
        /// itself; OnSessionTimer calls it only in WaitingForStreamingServerReply.
        /// </summary>
        private void CheckStreamingServerTimeout(bool spawn)
        {
            if (this.IctState.Milliseconds >= XRI_STREAMING_SERVER_TIMEOUT_MS)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ending call due to streaming server timeout.");
                }
                this.Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.ProtocolError, spawn);
            }
        }
        #endregion

        #region XRC handling

        /// <summary>
        /// Sends a call request to every site while holding the siteList lock. Each request sets
        /// IctState to WaitingForXrcSiteReply, so the XRC timeout check applies until a site
        /// answers.
        /// </summary>
        protected void SendXrcRequest()
        {
            lock (siteList)
            {
                foreach (var site in siteList)
                {
                    SendXrcRequest(site, true);
                }
            }
        }
        /// <summary>
        /// Builds a net call request for this unit that gives the site the local IPSC input port,
        /// attaches OnXrcResponse to the site's transaction and sends it. With waitForXrcSiteReply
        /// false, the current IctState and its timing are left unchanged.
        /// </summary>
        protected void SendXrcRequest(XrcSite site, bool waitForXrcSiteReply)
        {
            if (waitForXrcSiteReply)
            {
                IctState.Value = InterconnectState.WaitingForXrcSiteReply;
            }

            var request = new XrcTcNetCallRequest();
            request.Radio.Type = unitType;
            request.Radio.Id = UnitId;
            request.Port = this.AssignedIpscInUdpPort;

            var trans = site.GetTransaction();
            // Attached before Send so the result cannot arrive before the handler is in place.
            trans.OnTransResult += OnXrcResponse;
            if (debug[DebugLvl.XRI_CLP])
            {
                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Sending XRC request for call to site {0} - Port {1}", site.Key, this.AssignedIpscInUdpPort);
            }
            trans.Send(request);
        }

        /// <summary>
        /// The site list lock is held across OnLastSiteLeftCall(true). Because that call spawns,
        /// the shutdown does not run under this lock.
        /// </summary>
        public void HandleXrcSiteDisconnect(XrcSite site)
        {
            // RemoveFromSiteList takes this same lock again on the same thread, which the lock
            // statement allows. Holding the lock across the check and the removal keeps another
            // thread from removing the site in between.
            lock (siteList)
            {
                if (this.siteList.Contains(site))
                {
                    if (debug[DebugLvl.XRI_CLP])
                    {
                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Site {0} disconnected, removing from call.", site.Key);
                    }
                    bool isEmpty;
                    RemoveFromSiteList(site, out isEmpty);
                    if (isEmpty)
                    {
                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ending call due to last site gone.");
                        }
                        OnLastSiteLeftCall(true);
                    }
                }
            }
        }

        #region Site handling

        #region Message handling

        /// <summary>
        /// Entry point for each watched site's OnTcMessage. Casting msg to dynamic picks the
        /// overload from the message's runtime type, so net call responses and disconnects reach
        /// their own handlers and other message types reach the overload that only logs. The sender
        /// must be an XrcSite, or the cast throws.
        /// </summary>
        public virtual void HandleXrcMessage(object sender, XrcTcMsg msg)
        {
            HandleXrcMessage((XrcSite)sender, (dynamic)msg);
        }

        /// <summary>
        /// Fallback for message types with no specific overload; the message is logged and ignored.
        /// </summary>
        public virtual void HandleXrcMessage(XrcSite site, XrcTcMsg msg)
        {
            XriSession.debug.LogLine(DebugLvl.XRI_GEN, "XriInterconnectSession (Call ID - {0}) ignoring site message {1}", this.CallId, msg);
        }

        /// <summary>
        /// Handles a net call response that arrives as a site message after an earlier request got
        /// Pending. It is ignored unless the session is Incall, the target is this unit and the
        /// site is still in pendingSiteList.
        /// </summary>
        public virtual void HandleXrcMessage(XrcSite site, XrcTcNetCallResponse msg)
        {
            if (msg == null)
            {
                return;
            }
            XriSession.debug.LogLine(DebugLvl.XRI_GEN, "XriInterconnectSession.HandleXrcMessage(XrcTcNetCallResponse) - Call ID:  {0} - {1}", this.CallId, msg);

            if (State != XriSessionState.Incall)
            {
                return;
            }

            bool pending;
            // Only the membership test runs under the lock. The site can leave the list before the
            // removals below, and List.Remove on a missing site simply returns false.
            lock (pendingSiteList) pending = pendingSiteList.Contains(site);
            if (msg.Target.Type == unitType && this.UnitId == msg.Target.Id && pending)
            {
                XriSession.debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Handle XRC Response UnitID:{0} Result:{1} Message:{2}", this.UnitId, msg.Result, msg.ToString());

                if (msg.Result == TcCallRequestResultCode.Incall)
                {

                    // The lock makes the WaitingForXrcSiteReply check and the hook a single step
                    // against the same check in OnXrcResponse. Whether a later Incall reply also
                    // runs the hook depends on whether the hook changed IctState.
                    lock (onXrcSiteReplyReceivedLock)
                    {
                        if (this.IctState.Value == InterconnectState.WaitingForXrcSiteReply)
                        {
                            this.OnFirstXrcSiteReplyReceived();
                        }
                    }

                    // Adds the site as a client target of the streaming server, at the site's
                    // address and the port it sent. The port is cast to ushort, which keeps the
                    // low 16 bits of the value.
                    var request = new XssAddTarget();
                    request.ServerId = StreamingServerId;
                    request.IpAddr = site.HostAddress;
                    request.Port = (ushort)msg.Port;
                    request.TargetType = XssAddTarget.XSS_TARGET_TYPE_CLIENT;
                    XriSession.debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "0000 Sending XSS add target {0}", request);
                    XriSession.controller.StreamingServerSend(request);
                    lock (pendingSiteList) pendingSiteList.Remove(site);
                }
                else if (msg.Result != TcCallRequestResultCode.Pending)
                {
                    XriSession.debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "XRC removed due to pending state.  No busy q for interconenct.");
                    RemoveFromSiteList(site);
                    lock (pendingSiteList) pendingSiteList.Remove(site);                 
                }
                else if (msg.Result == TcCallRequestResultCode.Pending)
                {
                    if (debug[DebugLvl.XRI_CLP])
                    {
                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "XRC removed due to pending state.  No busy q for interconenct.");
                    }
                    var log = XriEventLog.GetInstance();
                    log.Log(new XriTrackResourceReqEvent
                    {
                        SiteId = site.SiteId,
                        TargetId = this.UnitId,
                        Time = DateTime.UtcNow
                    });                
                }

                // Checked after every matching response. If the last site has gone, the call ends
                // on a separate task, so the shutdown does not run inside the site message
                // callback.
                var isEmpty = false;
                lock (siteList)
                {
                    isEmpty = !siteList.Any();
                }

                if (isEmpty)
                {
                    OnLastSiteLeftCall(true);
                }
            }
        }
       
        /// <summary>
        /// Handles a site that drops this unit from the call. The message is ignored unless the
        /// session is Incall and the target is this unit. Unlike the other overloads, this one is
        /// not virtual.
        /// </summary>
        public void HandleXrcMessage(XrcSite site, XrcTcNetCallDisconnect msg)
        {
            if (debug[DebugLvl.XRI_GEN])
            {
                debug.LogLine(DebugLvl.XRI_GEN, "XriInterconnectSession.HandleXrcMessage(XrcTcNetCallDisconnect) (CallID - {0}) {1} {2}", this.CallId, msg, State);
            }
            if (State != XriSessionState.Incall)
            {
                return;
            }
            if (msg.Target.Type == unitType && msg.Target.Id == UnitId)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "XRC net call disconnect from site {0}.", site.Key);
                }
                bool isEmpty;
                RemoveFromSiteList(site, out isEmpty);
                // IctState is set before OnLastSiteLeftCall is spawned, so the timer can also act
                // on it. If the unit was still being rung, the timer ends the call as
                // RadioUnavailable, and whichever path reaches DoShutdown first decides the
                // status.
                if (isEmpty)
                {
                    if (this.IctState.Value == InterconnectState.WaitingForUserAnswer)
                    {
                        this.IctState.Value = InterconnectState.RadioDidNotAnswer;
                    }
                    else
                    {
                        this.IctState.Value = InterconnectState.LastSiteLeftCall;
                    }
                    OnLastSiteLeftCall(true);
                }
            }
        }

        /// <summary>
        /// Removes the site, detaches from its messages and reports whether the list is now empty.
        /// All of this happens in one locked step, so the result matches the removal.
        /// </summary>
        protected virtual void RemoveFromSiteList(XrcSite site, out bool isEmpty)
        {
            lock (siteList)
            {
                siteList.Remove(site);
                site.OnTcMessage -= HandleXrcMessage;
                isEmpty = !siteList.Any();
            }
        }

        /// <summary>
        /// Variant for callers that check for an empty list themselves afterwards.
        /// </summary>
        protected void RemoveFromSiteList(XrcSite site)
        {
            bool isEmpty;
            RemoveFromSiteList(site, out isEmpty);
        }

        /// <summary>
        /// With spawn true, the last-site handling runs on a new task. Callers that hold siteList
        /// or run inside a site or transaction callback use this, so the shutdown does not run
        /// under their lock. The timer passes false.
        /// </summary>
        protected void OnLastSiteLeftCall(bool spawn = true)
        {
            if (spawn)
            {
                System.Threading.Tasks.Task.Factory.StartNew(DoOnLastSiteLeftCall);
            }
            else
            {
                DoOnLastSiteLeftCall();
            }
        }

        /// <summary>
        /// Plays the error beep and ends the call as completed, unless lockShutdown is not obtained
        /// or the session has already shut down. Shutdown runs synchronously inside the lock block.
        /// Exceptions are logged here because nothing would observe them on a spawned task.
        /// </summary>
        private void DoOnLastSiteLeftCall()
        {
            try
            {
                using (var tryLock = new TryLock(lockShutdown, null))
                {
                    if (tryLock.GotLock)
                    {
                        if (State != XriSessionState.Shutdown)
                        {                        
                            if (debug[DebugLvl.XRI_CLP])
                            {
                                debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Last site left the call.  Call over");
                            }
                            this.BlockPlayWave(XriMessageConstants.BEEP_ERROR);
                            this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (debug[DebugLvl.XRI_ERR])
                {
                    debug.LogLine(DebugLvl.XRI_ERR, "Exception occurred while trying to DoOnLastSiteLeftCall:  {0}", ex);
                }
            }
        }

        # endregion

        #region XRC Transaction handling

        /// <summary>
        /// Like CheckStreamingServerTimeout, it reads only the time and relies on the caller to
        /// check IctState. Past 5000 ms it plays the no-answer prompt and ends the call with
        /// ProtocolError.
        /// </summary>
        private void CheckXrcTimeout(bool spawn)
        {
            if (this.IctState.Milliseconds >= XRI_XRC_CALLSETUP_TIMEOUT_MS)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "XRC Timeout.  Call over");
                }
                this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_NO_ANSWER_OUTBOUND);
                Shutdown(XriSessionShutdownReason.ErrorShutdown, XriCallStatusDescription.ProtocolError, spawn);
            }
        }

        /// <summary>
        /// Result handler for a call request transaction. Waiting results are ignored and leave the
        /// handler attached; any other result detaches it, so it runs once per final result. The
        /// transaction is matched to a site by SiteId and NetworkId. A site that was already
        /// removed gives null and the result is dropped, and SingleOrDefault throws if two sites in
        /// the list match.
        /// </summary>
        private void OnXrcResponse(XrcTcTrans tcTrans, XrcTcTransResult result)
        {
            if (result == XrcTcTransResult.Waiting)
            {
                return;
            }

            tcTrans.OnTransResult -= OnXrcResponse;
            XrcSite site;
            lock (siteList)
            {
                site = siteList.SingleOrDefault(item => (item.SiteId == tcTrans.SiteId) && (item.NetworkId == tcTrans.NetworkId));
            }

            if (site != null)
            {
                XriSession.debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "On XRC Response UnitID:{0} Result:{1} Message:{2}", this.UnitId, result, tcTrans.ToString());

                // Only Complete results are decoded; other final results go straight to the
                // empty-list check below.
                if (result == XrcTcTransResult.Complete)
                {
                    #region IsType Incall Response
                    if (tcTrans.Received.OpCode == XrcTcMsgOpCode.NetCallResponse)
                    {
                        var rsp = tcTrans.Received as XrcTcNetCallResponse;
                        if (rsp != null)
                        {
                            // Incall: the site accepts the call now, so it becomes a streaming
                            // server target without passing through pendingSiteList.
                            if (rsp.Result == TcCallRequestResultCode.Incall)
                            {
                                lock (onXrcSiteReplyReceivedLock)
                                {
                                    if (this.IctState.Value == InterconnectState.WaitingForXrcSiteReply)
                                    {
                                        this.OnFirstXrcSiteReplyReceived();
                                    }                              
                                }

                                var request = new XssAddTarget();
                                request.ServerId = StreamingServerId;
                                request.IpAddr = site.HostAddress;
                                request.Port = (ushort)rsp.Port;
                                request.TargetType = XssAddTarget.XSS_TARGET_TYPE_CLIENT;
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Sending XSS add target {0}", request.ToString());
                                }
                                XriSession.controller.StreamingServerSend(request);                                
                            }
                            else if (rsp.Result == TcCallRequestResultCode.Pending)
                            {
                                if (XriSession.debug[DebugLvl.XRI_CLP])
                                {
                                    XriSession.debug.LogLine(DebugLvl.XRI_CLP, "The result is pending. any resource is not available.");
                                }
                                this.OnPendingXrc(site);                            
                            }
                            else if (rsp.Result == TcCallRequestResultCode.NoPermission)
                            {
                                if (XriSession.debug[DebugLvl.XRI_CLP])
                                {
                                    XriSession.debug.LogLine(DebugLvl.XRI_CLP, "User does not have permission for this call");
                                }
                                
                                if (XriSession.debug[DebugLvl.XRI_CLP])
                                {
                                    XriSession.debug.LogLine(DebugLvl.XRI_CLP, "State111111 : {0}", State);
                                }

                                if (IctState.Value != InterconnectState.NoPermission)
                                {
                                    IctState.Value = InterconnectState.NoPermission;
                                }
                            }
                            else if (rsp.Result == TcCallRequestResultCode.Error)
                            {
                                if (XriSession.debug[DebugLvl.XRI_CLP])
                                {
                                    XriSession.debug.LogLine(DebugLvl.XRI_CLP, "Could not set up the session with the XRC.  Error Returnd.");
                                }
                                this.OnErrorXrc(site);                                                              
                            }
                            else if (rsp.Result == TcCallRequestResultCode.Invalid)
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Invalid Radio: {0}", this.UnitId);
                                }
                                this.BlockPlayWave(XriMessageConstants.WAVE_RADIO_INVALID);
                                this.RemoveFromSiteList(site);
                            }
                            else
                            {
                                if (debug[DebugLvl.XRI_CLP])
                                {
                                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Removing site {0}", site.Key);
                                }
                                this.RemoveFromSiteList(site);
                            }
                        }
                        else
                        {
                            // A reply that has the NetCallResponse opcode but is not an
                            // XrcTcNetCallResponse puts the site in pendingSiteList.
                            lock (pendingSiteList) pendingSiteList.Add(site);
                        }
                    }
                    #endregion

                    #region NCD Site call
                    else if (tcTrans.Received.OpCode == XrcTcMsgOpCode.NetCallDisconnect)
                    {
                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Removing site {0} NCD", site.Key);
                        }
                        var msg = tcTrans.Received as XrcTcNetCallDisconnect;
                        if (msg != null && msg.Target.Type == unitType && msg.Target.Id == UnitId)
                        {
                            this.RemoveFromSiteList(site);
                        }
                    }
                    #endregion
                }

                // Once no site is left, the call ends as completed on a spawned task, which is
                // Shutdown's default.
                var isEmpty = false;
                lock (siteList)
                {
                    isEmpty = !siteList.Any();
                }

                if (isEmpty)
                {
                    if (debug[DebugLvl.XRI_CLP])
                    {
                        debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "All sites gone from call.  Call over.");
                    }
                    this.Shutdown(XriSessionShutdownReason.NormalShutdown, XriCallStatusDescription.CompletedCall);
                }
            }
        }
        /// <summary>
        /// Default handling of an Error reply: the site is dropped from the call.
        /// </summary>
        protected virtual void OnErrorXrc(XrcSite site)
        {
            RemoveFromSiteList(site);
        }

        /// <summary>
        /// Default handling of a Pending reply. The list has no duplicate check, so a repeated
        /// Pending adds the site again, and each List.Remove later drops one entry. Outside the
        /// Incall state it only logs.
        /// </summary>
        protected virtual void OnPendingXrc(XrcSite site)
        {
            lock (pendingSiteList) pendingSiteList.Add(site);
            if (IctState.Value != InterconnectState.Incall)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                    debug.LogClpLine(XriSipSession.CallId, this.CallId, XriCallType.Unknown, "Ringing phone.");
                }
            }
        }

        /// <summary>
        /// Sends a SIP ringing indication and restarts ringTimer from zero, so OnSessionTimer
        /// measures the next ring interval from this ring. Only an inbound SIP session can ring.
        /// For any other session the method throws after the timer is reset and before it starts
        /// again.
        /// </summary>
        protected void RingPhone()
        {
            if (this.ringTimer.IsRunning)
            {
                this.ringTimer.Reset();
            }
            if (this.XriSipSession is XriSipInboundSession)
            {
                ((XriSipInboundSession)this.XriSipSession).Ringing();
            }
            else
            {
                throw new Exception("SipSession does not support ringing!");
            }
            if (!this.ringTimer.IsRunning)
            {
                this.ringTimer.Start();
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region Session management
        /// <summary>
        /// With spawn true, the default, the teardown runs on a new task and the caller returns at
        /// once. With false it runs on the caller's thread.
        /// </summary>
        public void Shutdown(XriSessionShutdownReason reason, XriCallStatusDescription description, bool spawn = true)
        {
            if (spawn)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => DoShutdown(reason, description));
            }
            else
            {
                DoShutdown(reason, description);
            }
        }

        /// <summary>
        /// Tears the call down once. A thread that does not get lockShutdown, or that finds State
        /// already Shutdown, does nothing, so duplicate requests from the timer, callbacks and the
        /// SIP handler have no effect.
        /// </summary>
        private void DoShutdown(XriSessionShutdownReason reason, XriCallStatusDescription description)
        {
            try
            {
                using (var tryLock = new TryLock(lockShutdown, null))
                {
                    if (tryLock.GotLock && State != XriSessionState.Shutdown)
                    {
                        // The goodbye prompt must come before the SIP shutdown below, because
                        // BlockPlayWave plays only while the SIP session is Incall.
                        this.BlockPlayWave(XriStreamingServerMessage.PROMPT_GOODBYE);
                        // An inbound call that never reached Incall is rejected rather than just
                        // closed.
                        if (State != XriSessionState.Incall && this.XriSipSession is XriSipInboundSession)
                        {
                            var inboundSession = (XriSipInboundSession)this.XriSipSession;
                            inboundSession.RejectRequest();
                        }
                        // Detached before the SIP state change, so OnXriSipSessionStateChange does
                        // not react to this session's own SIP shutdown.
                        this.XriSipSession.OnSessionStateChange -= OnXriSipSessionStateChange;
                        if (this.XriSipSession.State != SipSessionState.Shutdown)
                        {
                            this.XriSipSession.State = SipSessionState.Shutdown;
                        }
                        // Reason and description are stored before State changes, so they are
                        // already in place once State reads Shutdown.
                        ShutdownReason = reason;
                        ShutdownDescription = description;
                        // The State setter also detaches from all sites.
                        State = XriSessionState.Shutdown;
                        // A null id means the setup never passed. If a passing reply arrives after
                        // this point, OnStreamingServerResponse tears the server down itself.
                        if (StreamingServerId != null)
                        {
                            XriController.GetInstance().StreamingServerSend(new XssTeardown(StreamingServerId));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (XriDebug.GetInstance()[DebugLvl.XRI_ERR])
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_ERR, "Exception occurred while trying to shutdown XriIterconnectSession:  {0}", ex);
                }
            }
        }

        /// <summary>
        /// Debug text: the base text, the streaming server id printed as bytes or Unset, the
        /// interconnect state, the site keys read under the siteList lock, then the unit and the
        /// ports.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.Append(base.ToString());
            result.Append(" SSID:");
            result.Append(this.StreamingServerId == null ? "Unset" : ByteShift.PrintByteArray(this.StreamingServerId));
            result.Append(" InterconnectState:");
            result.Append(this.IctState.Value.ToString());
            result.Append(" Sites:");
            lock (siteList)
            {
                foreach (var site in siteList)
                {
                    result.Append(site.Key);
                    result.Append(" ");
                }
            }
            result.Append(" Target Type:");
            result.Append(this.unitType);
            result.Append(" Target ID:");
            result.Append(this.UnitId);
            result.Append(" IpscInUdp:");
            result.Append(this.AssignedIpscInUdpPort);
            result.Append(" IpscOutUdp:");
            result.Append(this.AssignedIpscOutUdpPort);
            result.Append(" Source ID:");
            result.Append(this.AssignedSourceId);
            result.Append(" PcmInUdp:");
            result.Append(this.AssignedPcmInUdpPort);
            result.Append(" PcmOutUdp:");
            result.Append(this.AssignedPcmOutUdpPort);
            return result.ToString();
        }

        /// <summary>
        /// A console set unit that matches this call and registers at a site other than xrcSite is
        /// treated as roamed. The timer then plays the no-answer prompt and ends the call as
        /// RadioUnavailable. Registrations of other unit types change nothing.
        /// </summary>
        public virtual void HandleRegistration(XrcSite site, XrcTcSuReg msg)
        {
            if (msg.Su.Type == XriConfigurationLib.UnitType.Consoleset &&
                msg.Su.Id == UnitId &&
                unitType == XriConfigurationLib.UnitType.Consoleset &&
               site.SiteId != this.xrcSite.SiteId)
            {
                if (debug[DebugLvl.XRI_CLP])
                {
                    debug.LogClpLine(XriSipSession.CallId, CallId, XriCallType.Unknown, "the call site and unit site are different.");
                }

                this.IctState.Value = InterconnectState.RadioRoamed;
                
            }
        }

        /// <summary>
        /// A deregistration of this call's unit ends the call through RadioRoamed only for a
        /// console set. For a radio, and for any other unit type, nothing changes.
        /// </summary>
        public virtual void HandleDeregistration(XrcSite site, XrcTcUnitDereg msg)
        {
            if (msg.Unit.Type == unitType && msg.Unit.Id == UnitId)
            {

                switch (unitType)
                {
                    case XriConfigurationLib.UnitType.Radio:
                        break;
                    case XriConfigurationLib.UnitType.Consoleset:

                        if (debug[DebugLvl.XRI_CLP])
                        {
                            debug.LogClpLine(XriSipSession.CallId, CallId, XriCallType.Unknown, "Radio deregistered.");
                        }

                        this.IctState.Value = InterconnectState.RadioRoamed;

                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Maps the SIP session's codec to a streaming server audio target type: G711_PCMU to the
        /// PCMU value, G711_PCMA to the PCMA value, and any other codec to the error value, which
        /// is also logged.
        /// </summary>
        public uint GetTargetType()
        {
            uint targetType;
            switch (XriSipSession.Codec)
            {
                case CodecType.G711_PCMU:
                    targetType = XriMessageConstants.AUDIO_TARGET_TYPE_PCMU;
                    break;
                case CodecType.G711_PCMA:
                    targetType = XriMessageConstants.AUDIO_TARGET_TYPE_PCMA;
                    break;
                default:
                    targetType = XriMessageConstants.AUDIO_TARGET_TYPE_ERROR;
                    if (XriSession.debug[DebugLvl.XRI_ERR])
                    {
                        XriSession.debug.LogLine(DebugLvl.XRI_ERR, "Error in XriInterconnectSession::GetTargetType() - Unknown AudioEncodingPayload: {0}", XriSipSession.Codec);
                    }
                    break;
            }
            return targetType;
        }
    }
}
