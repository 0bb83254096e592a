/*
 * Pong message of the streaming-server protocol, carrying only its opcode.
 */
namespace TalleNia.XriPipes.Messages
{
    public class XssPong : XriStreamingServerMessage
    {
        public const int OP_CODE = XSS_PONG;
        public override int OpCode
        {
            get { return OP_CODE; }
        }

        public XssPong() { }   
    }
}
