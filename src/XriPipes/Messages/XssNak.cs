namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Refuses the request with the same message id.
    /// </summary>
    public class XssNak : XriStreamingServerMessage
    {
        public override int OpCode
        {
            get { return XSS_NAK; }
        }
    }
}
