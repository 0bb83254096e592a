using System;
using System.Diagnostics;
using System.Text;
using System.Timers;
using TalleNia.MethodExtensions;
using TalleNia.Util;
using TalleNia.XriPipes;
using TalleNia.XriPipes.Messages;
using XriConfigurationLib;
using XriConfigurationLib.Logging;
using System.Linq;

namespace TalleNia.XriCall
{
  /// <summary>
  /// Base Session class.  
  /// Derived classes are expected to override OnSessionTimer.
  /// </summary>
  public abstract class XriSession
  {
    /// <summary>
    /// Timeouts checked in OnSessionTimer resolve only to about 50 ms plus handler time.
    /// </summary>
    private const double TIMER_INTERVAL_MS = 50;
    protected static readonly XriDebug debug = XriDebug.GetInstance();

    /// <summary>
    /// Global static XriController.
    /// </summary>
    protected static XriController controller = XriController.GetInstance();
    
    private XriSessionStateChangeHandler mOnStateChange;

    private System.Timers.Timer sessionTimer;

    /// <summary>
    /// Fired when the states of the instance changes.
    /// </summary>
    public event XriSessionStateChangeHandler OnStateChange
    {
      // Lock-free add and remove: retry until CompareExchange confirms no other thread replaced
      // the delegate in between.
      add
      {
        XriSessionStateChangeHandler handler;
        var wasAccessed = mOnStateChange;
        do
        {
          handler = wasAccessed;
          var newHandler = (XriSessionStateChangeHandler)System.Delegate.Combine(handler, value);
          wasAccessed = System.Threading.Interlocked.CompareExchange(ref mOnStateChange, newHandler, handler);
        } while (wasAccessed != handler);
      }
      remove
      {
        XriSessionStateChangeHandler handler;
        var wasAccessed = mOnStateChange;
        do
        {
          handler = wasAccessed;
          var newHandler = (XriSessionStateChangeHandler)System.Delegate.Remove(handler, value);
          wasAccessed = System.Threading.Interlocked.CompareExchange(ref mOnStateChange, newHandler, handler);
        } while (wasAccessed != handler);
      }
    }

    /// <summary>
    /// UUID for this call.  Useful for identifying the call with the GUI.
    /// </summary>
    public readonly string CallId = Guid.NewGuid().ToString();
    
    public int UserPin { get; set; }

    /// <summary>
    /// Stopwatch of the current state.  This does not recredate the entire stopwatch.Restart function, but continues
    /// to count time since the last transition happened.
    /// 
    /// This stopwatch is used to know how long the device has been in ringing, call connecting, and in call.
    /// </summary>
    private StateStopwatch<XriSessionState> sessionState = new StateStopwatch<XriSessionState> ( XriSessionState.Idle );
    private Stopwatch sessionStopwatch = new Stopwatch();
    private long sessionElapsedMs;
    
    /// <summary>
    /// Streaming Server UUID for easy access and messaging.
    /// </summary>
    public byte[] StreamingServerId { get; set; }

    private object sessionTimerLock = new object();
    
    public XriSessionShutdownReason ShutdownReason;
    public XriCallStatusDescription ShutdownDescription;

    /// <summary>
    /// Constructor that starts timer associated with the session.
    /// </summary>
    public XriSession ()
    {
      // Run time counts from construction, not from any later state.
      this.sessionStopwatch.Restart();
      this.sessionTimer = new System.Timers.Timer ( XriSession.TIMER_INTERVAL_MS );
      this.sessionTimer.Elapsed += new ElapsedEventHandler ( DoSessionTimer );
      this.sessionTimer.Start ();
    }

    /// <summary>
    /// Timer elapsed, does timer operations as well as calls the derived OnSessionTimer handler for Session
    /// Specific stuff.
    /// 
    /// This timer is used for timeout values and streaming server keepalives
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private void DoSessionTimer ( object sender, ElapsedEventArgs args )
    {
      this.sessionElapsedMs = this.sessionStopwatch.ElapsedMilliseconds;
      this.sessionState.TouchStoredElapsedTime();
      // The timer is stopped while the handler runs so ticks never overlap. The period is
      // therefore 50 ms plus handler time.
      this.sessionTimer.Stop ();
      this.OnSessionTimer ( sender, args );
      // Once Shutdown is reached the timer is never restarted.
      if ( this.sessionState != XriSessionState.Shutdown )
      {
        this.sessionTimer.Start ();
      }
    }

    protected abstract void OnSessionTimer ( object sender, ElapsedEventArgs args );

    public virtual XriSessionState State
    {
      get
      {
        return this.sessionState.Value;
      }
      // Setting the current state is a no-op. Leaving Shutdown throws InvalidOperationException.
      // Entering Shutdown stops the stopwatch and timer and detaches the tick handler before
      // listeners are told.
      set
      {
        if (debug[DebugLvl.XRI_CLP])
         debug.LogClpLine("unknown", this.CallId, XriCallType.Individual, "Session State Change {0} to {1}", this.sessionState.Value, value );

        if ( this.sessionState.Value != value )
        {
          if ( this.sessionState.Value == XriSessionState.Shutdown )
          {
            debug.LogLine ( DebugLvl.XRI_ERR, "Attempted to change session state from Shutdown to {0}!  Call ID:  {1}", value, this.CallId );
            throw new System.InvalidOperationException ( "Attempted to start a session that has already ended!" );
          }
          this.sessionState.Value = value;
          if ( this.sessionState == XriSessionState.Shutdown )
          {
            this.sessionStopwatch.Stop();
            this.sessionTimer.Stop ();
            this.sessionTimer.Elapsed -= this.DoSessionTimer;
          }
          // Raised after the new state is stored, on the thread that set it.
          mOnStateChange.SafeInvoke( this.sessionState.Value, this );
        }
      }
    }

    /// <summary>
    /// The running time of the instance.
    /// </summary>
    public long SessionRunTimeMs
    {
      get
      {
        return this.sessionStopwatch.ElapsedMilliseconds;
      }
    }

    public override string ToString ()
    {
      var buf = new StringBuilder ();
      buf.Append ( " Call ID:" );
      buf.Append ( this.CallId );
      buf.Append ( " State:" );
      buf.Append ( this.State );
      if ( this.State == XriSessionState.Shutdown )
      {
        buf.Append ( " Shutdown Reason:" );
        buf.Append ( this.ShutdownReason );
        buf.Append ( " Shutdown Description:" );
        buf.Append ( this.ShutdownDescription );
      }
      return buf.ToString ();
    }

    /// <summary>
    /// Does nothing without a streaming server id.
    /// </summary>
    public virtual void BlockPlayWave(uint waveId)
    {
      if (this.StreamingServerId != null)
      {
        var msg = XssBasePlayWave.Create(waveId);
        msg.ServerId = this.StreamingServerId;
        msg.PlayDirection = XriStreamingServerMessage.WAV_DIR_PHONE;
        var trans = controller.GetStreamingServerTransaction();
        // The wait ends on a send-buffer-dry event for this server or a NAK for this message.
        // TimeoutMs bounds it at 10 000 ms.
        trans.CustomMsgValidation += new XriNamedPipeServer.XriNpsMsgValidationHandler((msg2) =>
          {
            var ret = false;
            // The cast happens only after the opcode check, because && short-circuits.
            if ((msg2.OpCode == XriStreamingServerMessage.XSS_EVENT_SEND_BUF_DRY)
              && (((XssEventSendBufferDry)msg2).ServerId.SequenceEqual(this.StreamingServerId)))
            {
              ret = true;
            }
            if ((msg2.MessageId == msg.MessageId) && (msg2.OpCode == XriStreamingServerMessage.XSS_NAK))
            {
              ret = true;
            }
            
            return ret;
          });
        trans.TimeoutMs = 10000;
        trans.SendWait(msg);
      }
    }
  }
}
