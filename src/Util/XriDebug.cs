using System;
using System.IO;
using System.Linq;
using System.Text;
using XriConfigurationLib;

namespace TalleNia.Util
{
    /// <summary>
    /// The service's log. A line is written only while its level is switched on, to the standard output
    /// and to every output added (the debug console). Errors, general lines and site connections are on
    /// at start; ParseDebugCommand switches levels.
    /// </summary>
    public class XriDebug
    {
        private static readonly XriDebug instance = new XriDebug();

        private readonly bool[] levels = new bool[Enum.GetValues(typeof(DebugLvl)).Length];

        /// <summary>
        /// Replaced, never changed, so a writer can use it without a lock.
        /// </summary>
        private TextWriter[] outputs = { Console.Out };

        /// <summary>
        /// Set while this thread writes to the outputs. A line an output logs meanwhile (its own error)
        /// goes to the standard output only, so a failing output cannot write to itself again.
        /// </summary>
        [ThreadStatic]
        private static bool writing;

        private XriDebug()
        {
            this[DebugLvl.XRI_ERR] = true;
            this[DebugLvl.XRI_GEN] = true;
            this[DebugLvl.XRC_CON] = true;
        }

        public static XriDebug GetInstance()
        {
            return instance;
        }

        public bool this[DebugLvl lvl]
        {
            get { return this.levels[(int)lvl]; }
            set { this.levels[(int)lvl] = value; }
        }

        public void AddOutput(TextWriter output)
        {
            lock (this.levels)
            {
                this.outputs = this.outputs.Concat(new[] { output }).ToArray();
            }
        }

        /// <summary>
        /// Without args the format is written as it is.
        /// </summary>
        public void LogLine(DebugLvl lvl, string format, params object[] args)
        {
            if (this[lvl])
            {
                this.Write(string.Format("{0:HH:mm:ss.fff} {1} {2}", DateTime.Now, lvl, Format(format, args)));
            }
        }

        /// <summary>
        /// A call-processing line (XRI_CLP) with the SIP call id, the XRI call id and the call type.
        /// </summary>
        public void LogClpLine(string sipCallId, string xriCallId, XriCallType callType, string format, params object[] args)
        {
            this.LogLine(DebugLvl.XRI_CLP, "[{0}][{1}][{2}] {3}", sipCallId, xriCallId, callType, Format(format, args));
        }

        /// <summary>
        /// A level's name switches it, ALL switches every level on and NONE every level off; then the
        /// levels are listed with their state. Anything else only lists them.
        /// </summary>
        public void ParseDebugCommand(string line)
        {
            var command = line.Trim().ToUpperInvariant();
            DebugLvl lvl;
            if (command == "ALL" || command == "NONE")
            {
                Array.Fill(this.levels, command == "ALL");
            }
            else if (Enum.TryParse(command, out lvl) && Enum.IsDefined(typeof(DebugLvl), lvl))
            {
                this[lvl] = !this[lvl];
            }

            var menu = new StringBuilder("Debug levels (type a name to switch it, ALL or NONE):");
            foreach (DebugLvl each in Enum.GetValues(typeof(DebugLvl)))
            {
                menu.AppendFormat("\r\n  {0,-18}{1}", each, this[each] ? "on" : "off");
            }
            this.Write(menu.ToString());
        }

        private static string Format(string format, object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(string line)
        {
            if (writing)
            {
                Console.Out.WriteLine(line);
                return;
            }
            writing = true;
            try
            {
                foreach (var output in this.outputs)
                {
                    output.WriteLine(line);
                }
            }
            finally
            {
                writing = false;
            }
        }
    }
}
