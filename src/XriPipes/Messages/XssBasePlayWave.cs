using System.IO;
using System.Text;
using NnmMessaging;
using TridentCommon;

namespace TalleNia.XriPipes.Messages
{
  /// <summary>
  /// Base class that defines most of a play wave request.
  /// Create decides which message is most appropriate to
  /// encode/decode for each possible prompt.
  /// </summary>
  public abstract class XssBasePlayWave : XriStreamingServerMessage
  {
    #region Static

    /// <summary>
    /// The index is the prompt constant: entry 0 is TONE_KEY (0x00) and entry 24 is
    /// TONE_440_HZ_75_MS (0x18). The order must follow the constants exactly.
    /// </summary>
    protected static readonly string[] customPromptFileLocations = new[]
      {
        "/trident/promptfiles/TONE_KEY",
        "/trident/promptfiles/TONE_UNKEY",
        "/trident/promptfiles/PROMPT_GREETING",
        "/trident/promptfiles/PROMPT_CONNECTING_PLEASE_WAIT",
        "/trident/promptfiles/TONE_440_HZ_250_MS",
        "/trident/promptfiles/TONE_CALL_CONNECTED",
        "/trident/promptfiles/TONE_CALL_DISCONNECTED",
        "/trident/promptfiles/PROMPT_ENTER_CALL_TYPE",
        "/trident/promptfiles/PROMPT_ENTER_CALL_TYPE_DETAILS",
        "/trident/promptfiles/PROMPT_ENTER_RADIO_ID",
        "/trident/promptfiles/PROMPT_ENTER_NUMBER",
        "/trident/promptfiles/PROMPT_DIAL_TIME_EXPIRED",
        "/trident/promptfiles/PROMPT_CALL_TIME_EXPIRED",
        "/trident/promptfiles/PROMPT_GOODBYE",
        "/trident/promptfiles/PROMPT_INVALID_NUMBER",
        "/trident/promptfiles/PROMPT_RADIO_ID_INVALID",
        "/trident/promptfiles/PROMPT_PLEASE_TRY_AGAIN",
        "/trident/promptfiles/PROMPT_ENTER_PIN",
        "/trident/promptfiles/PROMPT_INVALID_PIN",
        "/trident/promptfiles/PROMPT_RADIO_NOT_AVAILABLE",
        "/trident/promptfiles/PROMPT_CALL_COMPLETE",
        "/trident/promptfiles/TONE_TELEPHONE_RING",
        "/trident/promptfiles/TONE_DEKEY",
        "/trident/promptfiles/TONE_KEYUP",
        "/trident/promptfiles/TONE_440_HZ_75_MS"
      };

    #endregion // Static

    /// <summary>
    /// Current wave ID, also the prompt number to be played.
    /// </summary>
    public uint WaveId { get; set; }
    
    /// <summary>
    /// This is a byte array to make it easier to shove around.
    /// All code should treat this variable as the Tuuid type.
    /// </summary>
    private byte[] serverId;

    /// <summary>
    /// Tuuid representation of Server ID
    /// </summary>
    public byte[] ServerId
    {
      // A zeroed 16-byte id is allocated on first read. This way DoEncode always writes an id and
      // Decode has an array to fill.
      get
      {
        if ( serverId == null )
        {
          // This should guard against accidentally corrupting your memory space. 
          serverId = new byte[ 16 ];
        }
        return serverId;
      }
      set
      {
        serverId = value;
      }
    }

    /// <summary>
    /// Play wave to phone, radio or both (1, 2 or 3)
    /// </summary>
    public uint PlayDirection { get; set; }

    protected XssBasePlayWave()
    {
    }

    /// <summary>
    /// Uses the file-based message when a file exists at the path for this prompt, otherwise the
    /// built-in one. A waveId of 25 or more throws IndexOutOfRangeException.
    /// </summary>
    public static XssBasePlayWave Create(uint waveId)
    {
      if (File.Exists(customPromptFileLocations[waveId]))
      {
        return new XssPlayWaveFile(waveId);
      }
      return new XssPlayWave(waveId);
    }

    protected XssBasePlayWave(uint waveId)
    {
      this.WaveId = waveId;
    }

    /// <summary>
    /// Body: 4-byte wave id, the server id bytes (16 by default), 4-byte direction. That is 24
    /// bytes with the default id.
    /// </summary>
    protected override void DoEncode(BinaryWriter bw)
    {
      base.DoEncode(bw);
      bw.Write(this.WaveId);
      bw.Write(this.ServerId);
      bw.Write(this.PlayDirection);
    }

    public override void Decode(BinaryReader br)
    {
      base.Decode(br);
      this.WaveId = br.ReadUInt32();
      // Fills the current array in place, so an array previously assigned to ServerId is
      // overwritten rather than replaced.
      br.Read(this.ServerId, 0, this.ServerId.Length);
      this.PlayDirection = br.ReadUInt32();
    }

    public override string ToString()
    {
      var buf = new StringBuilder(base.ToString());
      buf.Append("  Session ID:  ");
      buf.Append(Tuuid.ToUuidString(this.ServerId));
      buf.Append("  Wave ID:  ");
      buf.Append(this.WaveId);
      return buf.ToString();
    }
  }
}
