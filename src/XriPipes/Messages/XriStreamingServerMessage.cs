/*
 * Base framing for messages between tridentd and the streaming servers. Encode has the subclass
 * write its body through DoEncode, then writes a 12-byte header (start word, body length, opcode,
 * message id), a Fletcher-16 of that header, the body's Fletcher-16 (0 when there is no body) and
 * finally the body. Decode reads the same 16-byte prefix back and leaves the body to subclass
 * overrides, which call it first. ValidateHeader decodes a received prefix and accepts it only
 * when the header checksum matches.
 */
using System.IO;
using System.Text;
using XriConfigurationLib;

namespace TalleNia.XriPipes.Messages
{
  /// <summary>
  /// Base class that defines the structure of messages between the tridentd and Streaming Servers.
  /// </summary>
  public abstract class XriStreamingServerMessage
  {
    #region Helper Classes

    /// <summary>
    /// Minimal concrete subclass used only by ValidateHeader to run the base Decode; its OpCode
    /// returns whatever opcode was read from the wire.
    /// </summary>
    private class ValidationHelper : XriStreamingServerMessage
    {
      public override int OpCode
      {
        get
        {
          return this.ActualOpcode;
        }
      }
    }

    #endregion // Helper Classes 

    #region Pub Static Vars

    /// <summary>
    /// BinaryWriter writes this little-endian, so the wire carries 0xC3 and then 0xA7; the two byte
    /// constants below hold those halves.
    /// </summary>
    public const ushort START_WORD = (0xA7 << 8) | 0xC3;
    public const byte START_WORD_LOW = (byte) (START_WORD & 0x00FF);
    public const byte START_WORD_HIGH = (byte) ((START_WORD & 0xFF00) >> 8);

    /// <summary>
    /// 16 is the 12 checksummed header bytes plus the 2-byte header hash and the 2-byte body hash,
    /// which is exactly what Decode consumes.
    /// </summary>
    public const int SIZE_OF_BASE_CLASS = 16; // this is start word + body size + body hash + the below
    /// <summary>
    /// 14 is the 12 checksummed bytes plus the header hash, which is everything before the body
    /// hash.
    /// </summary>
    public const int SIZE_OF_HEADER = 14;
    public const int SIZE_OF_HEADER_CHECKSUMMED = 12; // The Size of the header that is checksummed
    #endregion // Pub Static Vars

    #region OP Codes

    // Setup Packets, sent once at beginning of session
    public const int XSS_SETUP_REQ = 1;
    public const int XSS_SETUP_RSP = 2;
    public const int XSS_ADD_TARGET = 3;
    public const int XSS_TEARDOWN = 4;
    public const int XSS_DIAL = 6;
    public const int XSS_PLAY_WAV = 7;
    public const int XSS_STOP_WAV = 8;
    public const int XSS_PLAY_WAV_FILE = 9;

    // Streaming Server Event Packets.  
    public const int XSS_EVENT_LOST_AUDIO = 5;
    public const int XSS_EVENT_MAX_CALL_TIME_EXCEEDED = 10;
    public const int XSS_EVENT_FIRST_RADIO_AUDIO = 11;
    public const int XSS_EVENT_PHONE_DTMF = 12;
    public const int XSS_EVENT_SEND_BUF_DRY = 13;

    public const int XSS_VERSION_INFO = 0xFFFA;
    public const int XSS_PING = 0xFFFB;
    public const int XSS_PONG = 0xFFFC;
    
    public const int XSS_ACK = 0xFFFF;
    public const int XSS_NAK = 0xFFFE;
    #endregion // OP Codes

    #region Server Types

    public const byte XSS_SERVER_TYPE_PCM_TO_IPSC = 1;
    public const byte XSS_SERVER_TYPE_GROUP_INTERCONNECT = 2;
    public const byte XSS_SERVER_TYPE_PRIVATE_INTERCONNECT = 3;
    public const byte XSS_SERVER_TYPE_PROMPT_INTERCONNECT = 4;
    public const byte XSS_SERVER_TYPE_PROMPT_TO_GROUP_INTERCONNECT = 5;
    public const byte XSS_SERVER_TYPE_PROMPT_TO_PRIVATE_INTERCONNECT = 6;


    #endregion // Server Types

    #region Setup Request modes

    public const int XSS_KEY_MODE_MANUAL = 0;
    public const int XSS_KEY_MODE_VOX = 1;

    public const int XSS_TARGET_TYPE_IPSC = 0;
    public const int XSS_TARGET_TYPE_G711_ULAW = 1;
    public const int XSS_TARGET_TYPE_G711_ALAW = 2;
    
    #endregion // Setup Request modes

    #region IPSC Call Types

    public const int IPSC_GRP_VOICE_CALL = 128;
    public const int IPSC_PVT_VOICE_CALL = 129;

    #endregion // IPSC Call Types

    #region Prompt Types

    public const int TONE_KEY = 0x00;
    public const int TONE_UNKEY = 0x01;
    public const int PROMPT_GREETING = 0x02;
    public const int PROMPT_CONNECTING_PLEASE_WAIT = 0x03;
    public const int TONE_440_HZ_250_MS = 0x04;
    public const int TONE_CALL_CONNECTED = 0x05;
    public const int TONE_CALL_DISCONNECTED = 0x06;
    public const int PROMPT_ENTER_CALL_TYPE = 0x07;
    public const int PROMPT_ENTER_CALL_TYPE_DETAILS = 0x08;
    public const int PROMPT_ENTER_RADIO_ID = 0x09;
    public const int PROMPT_ENTER_NUMBER = 0x0A;
    public const int PROMPT_DIAL_TIME_EXPIRED = 0x0B;
    public const int PROMPT_CALL_TIME_EXPIRED = 0x0C;
    public const int PROMPT_GOODBYE = 0x0D;
    public const int PROMPT_INVALID_NUMBER = 0x0E;
    public const int PROMPT_RADIO_ID_INVALID = 0x0F;
    public const int PROMPT_PLEASE_TRY_AGAIN = 0x10;
    public const int PROMPT_ENTER_PIN = 0x11;
    public const int PROMPT_INVALID_PIN = 0x12;
    public const int PROMPT_RADIO_NOT_AVAILABLE = 0x13;
    public const int PROMPT_CALL_ENDED = 0x14;
    public const int TONE_TELEPHONE_RING = 0x15;
    public const int TONE_DEKEY = 0x16;
    public const int TONE_KEYUP = 0x17;
    public const int TONE_440_HZ_75_MS = 0x18;

    public const int WAV_DIR_PHONE = 0x01;
    public const int WAV_DIR_RADIO = 0x02;
    public const int WAV_DIR_BOTH = 0x03;

    public const int SESSION_RESPONSE_OK = 0x01;
    public const int SESSION_RESPONSE_ERROR = 0x02;
    public const int SESSION_RESPONSE_ALREADY_EXISTS = 0x03;
    
    public const int DIAL_STRING_MAX = 22; // Limited by PBX 911 call, specifically 911ACAC
    #endregion // Prompt Types

    public int MessageId { get; set; }
    
    /// <summary>
    /// Encode sets it from the computed hash and Decode sets it from the wire; ValidateHeader
    /// compares the decoded value with a freshly computed hash.
    /// </summary>
    private ushort HeaderChecksum { get; set; }
    private ushort BodyChecksum { get; set; }


    /// <summary>
    /// Holds the opcode as read by Decode, whereas Encode writes the abstract OpCode; only
    /// ValidationHelper reports this value.
    /// </summary>
    private ushort ActualOpcode { get; set; }
    private int BodyLength { get; set; }

    public abstract int OpCode { get; }

    public void Encode(BinaryWriter bw)
    {
      var headerStream = new MemoryStream();
      var headerWriter = new BinaryWriter(headerStream);

      var bodyStream = new MemoryStream();
      var bodyWriter = new BinaryWriter(bodyStream);

      // The body is encoded first into its own stream so its length is known before the header is
      // written.
      this.DoEncode(bodyWriter);
      var bytes = bodyStream.ToArray();

      headerWriter.Write(START_WORD);
      // Written as 4 little-endian bytes, so a 20-byte body gives 14 00 00 00.
      headerWriter.Write((uint)bytes.Length);
      headerWriter.Write((ushort)this.OpCode);
      headerWriter.Write(this.MessageId);
      var headerArray = headerStream.ToArray();
      bw.Write(headerArray);
      // Fletcher-16 covers only the 12 header bytes, which do not include either hash field.
      var headerHash = TridentCommon.ByteShift.Fletcher16(headerArray);
      bw.Write(headerHash);
      this.HeaderChecksum = headerHash;
      this.BodyLength = bytes.Length;
      // With no body, a zero body hash is still written so the prefix stays 16 bytes, and
      // BodyChecksum keeps whatever value it had before.
      if (bytes.Length == 0)
      {
        bw.Write((ushort)0);
        return;
      }

      // Start encoding the body
      var bodyHash = TridentCommon.ByteShift.Fletcher16(bytes);
      bw.Write(bodyHash);
      this.BodyChecksum = bodyHash;
      bw.Write(bytes);
    }

    protected virtual void DoEncode(BinaryWriter bw)
    {
      // Virtual empty function, should be overloaded when needed.
    }

    protected XriStreamingServerMessage()
    {
    }

    /// <summary>
    /// Reads the 16-byte prefix in Encode's order, and subclasses call it before reading their body
    /// fields. The start word is consumed but not compared with START_WORD.
    /// </summary>
    public virtual void Decode(BinaryReader br)
    {
      br.ReadUInt16(); // start word
      this.BodyLength = (int) br.ReadUInt32();
      this.ActualOpcode = br.ReadUInt16();
      this.MessageId = br.ReadInt32();
      this.HeaderChecksum = br.ReadUInt16();
      this.BodyChecksum = br.ReadUInt16();
    }

    /// <summary>
    /// Returns true and fills the outs only when the Fletcher-16 of buf's first 12 bytes equals the
    /// header hash decoded from bytes 12 and 13; otherwise all outs stay 0. The decode stream is
    /// limited to amtRead bytes, so fewer than 16 readable bytes makes BinaryReader throw at end of
    /// stream.
    /// </summary>
    public static bool ValidateHeader(byte[] buf, int amtRead, out ushort opcode, out int bodyLength, out ushort bodyHash)
    {
      opcode = 0;
      bodyLength = 0;
      bodyHash = 0;
      // compute hash
      var computedHash = TridentCommon.ByteShift.Fletcher16(buf, 0, XriStreamingServerMessage.SIZE_OF_HEADER_CHECKSUMMED);
      var helper = new ValidationHelper();
      helper.Decode(new BinaryReader(new MemoryStream(buf, 0, amtRead)));

      if (computedHash == helper.HeaderChecksum)
      {
        opcode = helper.ActualOpcode;
        bodyLength = helper.BodyLength;
        bodyHash = helper.BodyChecksum;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Prints the subclass opcode and the message id in decimal, and the play-wave and
    /// setup-request subclasses append their own fields to this text.
    /// </summary>
    public override string ToString()
    {
      var buf = new StringBuilder();
      buf.Append(" OP CODE:");
      buf.Append(this.OpCode);
      buf.Append(" MsgID:");
      buf.Append(this.MessageId);
      return buf.ToString();
    }
  }
}
