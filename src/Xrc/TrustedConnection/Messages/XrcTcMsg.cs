/*
 * Frames trusted-connection messages: a static table maps each opcode to its message class, and
 * each subclass supplies its opcode plus an optional body through EncodeBody and Decode. Encode
 * writes a 26-byte header: a 2-byte opcode, 16-byte message GUID, 2-byte sender id, 4-byte body
 * length and a CRC-16 CCITT over those 24 bytes. Only when the body is non-empty does it then
 * write the body followed by the body's own CRC. Decode starts reading at the message id, so the
 * caller must have consumed the opcode. The static helpers read opcode, length and header CRC
 * straight from a raw buffer at fixed offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using XriConfigurationLib;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
  public abstract class XrcTcMsg
  {
    /// <summary>
    /// Lookup from wire opcode to message class, filled once by the static constructor.
    /// </summary>
    public static Dictionary<XrcTcMsgOpCode, Type> OpCode2Type;

    static XrcTcMsg()
    {
      OpCode2Type = new Dictionary<XrcTcMsgOpCode, Type> 
      {
        { XrcTcMsgOpCode.RegistrationRequest, typeof (XrcTcRegReq) },
        { XrcTcMsgOpCode.RegistrationResponse, typeof (XrcTcRegResp) },
        { XrcTcMsgOpCode.KeepAlive, typeof(XrcTcKeepAlive) },
        { XrcTcMsgOpCode.WatchSuReg, typeof (XrcTcWatchReg) },
        { XrcTcMsgOpCode.SuReg, typeof (XrcTcSuReg) },
        { XrcTcMsgOpCode.WatchCall, typeof (XrcTcWatchCall) },
        { XrcTcMsgOpCode.CallInfo, typeof (XrcTcCallInfo) },
        { XrcTcMsgOpCode.KeyInfo, typeof (XrcTcKeyInfo) },
        { XrcTcMsgOpCode.NetCallRequest, typeof (XrcTcNetCallRequest) },
        { XrcTcMsgOpCode.NetCallResponse, typeof (XrcTcNetCallResponse) },
        { XrcTcMsgOpCode.NetCallDisconnect, typeof (XrcTcNetCallDisconnect) },
        { XrcTcMsgOpCode.UnitDereg, typeof (XrcTcUnitDereg) },
        { XrcTcMsgOpCode.MassReg, typeof (XrcTcMassReg) },
        { XrcTcMsgOpCode.FirstVoiceSeen, typeof(XrcTcFirstVoiceSeen) },
        { XrcTcMsgOpCode.DialString, typeof(XrcTcDialString) },
        { XrcTcMsgOpCode.GroupListReg, typeof(XrcTcGroupListReg) },
        { XrcTcMsgOpCode.GroupReg, typeof(XrcTcGroupReg) },
        { XrcTcMsgOpCode.ACK, typeof(XrcTcAck) },
        { XrcTcMsgOpCode.NAK, typeof(XrcTcNak) },
      };

    }
    public const int HEADER_LEN = 26;
    public abstract XrcTcMsgOpCode OpCode { get; }

    public int FromId { get; set; }
    public uint Len { get; set; }

    /// <summary>
    /// A fresh 16-byte GUID is generated for each instance, and Decode overwrites it with the
    /// received id.
    /// </summary>
    public byte[] MessageId = Guid.NewGuid()
      .ToByteArray();

    public int HeaderCrc { get; set; }

    public override string ToString()
    {
      var str = new StringBuilder();
      str.Append(" OP CODE:");
      str.AppendFormat("0x{0:X2}", (int)this.OpCode);
      str.Append(" From:");
      str.Append(this.FromId);
      str.Append(" MsgId:");
      str.Append(ByteShift.PrintByteArray(this.MessageId));
      return str.ToString();
    }
    public void Encode(Stream str)
    {

      var crc = 0;
      var bytes = this.EncodeBody();
      if ( bytes == null )
      {
        this.Len = 0;
      }
      else
      {
        this.Len = (uint)bytes.Length;
      }
      
      var os = new MemoryStream();
      ByteShift.PutUshort((ushort)this.OpCode, os);
      os.Write(this.MessageId, 0, this.MessageId.Length);
      // FromId is truncated to 16 bits on the wire, so 70000 is sent as 4464.
      ByteShift.PutUshort((ushort)this.FromId, os);
      ByteShift.PutUint(this.Len, os);
      // The CRC covers the 24 bytes written so far and is then appended, which makes the header
      // HEADER_LEN bytes long.
      this.HeaderCrc = ByteShift.GetCrc16CCITT(os.ToArray(), 0, os.Length);
      
      ByteShift.PutUshort((ushort)this.HeaderCrc, os);
      if ( this.Len > 0 )
      {
        crc = ByteShift.GetCrc16CCITT(bytes, 0, bytes.Length);
        os.Write(bytes, 0, bytes.Length);
        ByteShift.PutUshort((ushort)crc, os);
      }
      var sendBuf = os.ToArray();
      str.Write(sendBuf, 0, (int)os.Length);
    }

    public virtual byte[] EncodeBody() 
    {
      return null;
    }

    public virtual void Decode(Stream str)
    {
      str.Read(this.MessageId, 0, this.MessageId.Length);
      this.FromId = ByteShift.GetUshort(str);
      // The body length is read only to advance the stream; Len is left unchanged.
      ByteShift.GetUint(str);
      this.HeaderCrc = ByteShift.GetUshort(str);
    }

    public static XrcTcMsgOpCode GetOpCode(byte[] buffer)
    {
      return (XrcTcMsgOpCode) ByteShift.GetUshort(buffer, 0);
    }
    public static uint GetLen(byte[] buffer)
    {
      // Offset 20 is the length field: 2 opcode bytes, 16 GUID bytes and 2 sender bytes come
      // before it.
      return ByteShift.GetUint(buffer, 20);
    }
    public static int GetHeaderCrc(byte[] buffer)
    {
      return ByteShift.GetUshort(buffer, 24);
    }
  }
  public class XrcTcKeyInfo : XrcTcMsg
  {
    public XriUnit Radio = new XriUnit();


    public KeyType Keyup { get; set; }

    /// <summary>
    /// The body is the unit record's encoding followed by one byte for the key state, and Decode
    /// reads them back in that order.
    /// </summary>
    public override byte[] EncodeBody()
    {
      var ms = new MemoryStream();
      this.Radio.Encode(ms);
      ms.WriteByte((byte)this.Keyup);

      return ms.ToArray();
    }

    public override void Decode(Stream str)
    {
      base.Decode(str);
      this.Radio.Decode(str);
      this.Keyup = (KeyType) str.ReadByte();
    }

    public override XrcTcMsgOpCode OpCode
    {
      get { return XrcTcMsgOpCode.KeyInfo; }
    }

   
  }
}
