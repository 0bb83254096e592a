namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// The prompts and audio types the calls ask the streaming server for. A wave id is a prompt
    /// number (below 25, see XssBasePlayWave).
    /// </summary>
    public static class XriMessageConstants
    {
        public const uint RADIO_DIR = XriStreamingServerMessage.WAV_DIR_RADIO;

        public const uint WAVE_RADIO_NO_ANSWER_OUTBOUND = XriStreamingServerMessage.PROMPT_RADIO_NOT_AVAILABLE;
        public const uint BEEP_ERROR = XriStreamingServerMessage.TONE_440_HZ_250_MS;
        public const uint WAVE_CALL_TIMEOUT = XriStreamingServerMessage.PROMPT_CALL_ENDED;
        public const uint WAVE_CALL_TIME_EXPIRED = XriStreamingServerMessage.PROMPT_CALL_TIME_EXPIRED;
        public const uint WAVE_RADIO_ANSWER_EXPIRED = XriStreamingServerMessage.PROMPT_DIAL_TIME_EXPIRED;
        public const uint WAVE_RADIO_INVALID = XriStreamingServerMessage.PROMPT_RADIO_ID_INVALID;

        public const uint AUDIO_TARGET_TYPE_PCMU = XriStreamingServerMessage.XSS_TARGET_TYPE_G711_ULAW;
        public const uint AUDIO_TARGET_TYPE_PCMA = XriStreamingServerMessage.XSS_TARGET_TYPE_G711_ALAW;

        /// <summary>
        /// No audio type: the phone's codec is neither PCMU nor PCMA.
        /// </summary>
        public const uint AUDIO_TARGET_TYPE_ERROR = uint.MaxValue;
    }
}
