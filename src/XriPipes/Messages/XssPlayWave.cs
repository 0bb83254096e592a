namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Plays one of the streaming server's built-in prompts.
    /// </summary>
    public class XssPlayWave : XssBasePlayWave
    {
        public XssPlayWave(uint waveId)
            : base(waveId)
        {
        }

        public override int OpCode
        {
            get { return XSS_PLAY_WAV; }
        }
    }
}
