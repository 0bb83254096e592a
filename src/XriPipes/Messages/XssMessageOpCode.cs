namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Opcodes of the streaming server's replies.
    /// </summary>
    public static class XssMessageOpCode
    {
        /// <summary>
        /// The reply to a setup request: XssSetupPcmToIpscResp.
        /// </summary>
        public const int XSS_ACK_PCMTOIPSC_SETUP = XssSetupPcmToIpscResp.OP_CODE;
    }
}
