namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Asks the other side for a XssPong.
    /// </summary>
    public class XssPing : XriStreamingServerMessage
    {
        public override int OpCode
        {
            get { return XSS_PING; }
        }
    }
}
