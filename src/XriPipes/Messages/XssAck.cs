namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Acknowledges the request with the same message id.
    /// </summary>
    public class XssAck : XriStreamingServerMessage
    {
        public override int OpCode
        {
            get { return XSS_ACK; }
        }
    }
}
