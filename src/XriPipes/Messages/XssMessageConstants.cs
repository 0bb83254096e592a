namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Values carried in streaming-server replies.
    /// </summary>
    public static class XssMessageConstants
    {
        /// <summary>
        /// The Result of a setup reply whose session was made.
        /// </summary>
        public const byte XSS_RESULT_PASS = XriStreamingServerMessage.SESSION_RESPONSE_OK;
    }
}
