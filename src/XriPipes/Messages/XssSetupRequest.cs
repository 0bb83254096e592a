using System.IO;
using System.Text;

namespace TalleNia.XriPipes.Messages
{
  /// <summary>
  /// Message which tells a streaming server to enter a given mode with provided settings.
  /// </summary>
  public abstract class XssSetupRequest : XriStreamingServerMessage
  {
    /// <summary>
    /// Every setup variant shares this opcode, and ServerType tells them apart.
    /// </summary>
    public const int OP_CODE = XSS_SETUP_REQ;
    
    /// <summary>
    /// Mode to start the interconnect in.
    /// </summary>
    public byte ServerType { get; set; }

    public override int OpCode
    {
      get
      {
        return XssSetupRequest.OP_CODE;
      }
    }

    /// <summary>
    /// ServerType is always the first body byte. Subclasses append their fields after it.
    /// </summary>
    protected override void DoEncode(BinaryWriter bw)
    {
      base.DoEncode(bw);
      bw.Write(this.ServerType);
    }

    public override void Decode(BinaryReader br)
    {
      base.Decode(br);
      this.ServerType = br.ReadByte();
    }

    public override string ToString()
    {
      var buf = new StringBuilder();
      buf.Append(base.ToString());
      buf.Append(" Server Type:");
      buf.Append(this.ServerType);
      return buf.ToString();
    }
  }
}
