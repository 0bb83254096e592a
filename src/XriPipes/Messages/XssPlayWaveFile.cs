using System.IO;

namespace TalleNia.XriPipes.Messages
{
    /// <summary>
    /// Plays a prompt from its file. Body: that of XssBasePlayWave, then the file's path as a
    /// length-prefixed UTF-8 string.
    /// </summary>
    public class XssPlayWaveFile : XssBasePlayWave
    {
        public XssPlayWaveFile(uint waveId)
            : base(waveId)
        {
            FilePath = customPromptFileLocations[waveId];
        }

        public string FilePath { get; set; }

        public override int OpCode
        {
            get { return XSS_PLAY_WAV_FILE; }
        }

        protected override void DoEncode(BinaryWriter bw)
        {
            base.DoEncode(bw);
            bw.Write(FilePath);
        }

        public override void Decode(BinaryReader br)
        {
            base.Decode(br);
            FilePath = br.ReadString();
        }

        public override string ToString()
        {
            return base.ToString() + "  File:  " + FilePath;
        }
    }
}
