using System;

namespace TridentCommon
{
    /// <summary>
    /// Conversions of the values that radio sites send.
    /// </summary>
    public static class TridentConvert
    {
        private static readonly ulong MaxTimeStampMs = (ulong)(DateTime.MaxValue - DateTime.UnixEpoch).TotalMilliseconds;

        /// <summary>
        /// A registration timestamp counts milliseconds since 1970-01-01 UTC. One too large for a
        /// DateTime gives DateTime.MaxValue.
        /// </summary>
        public static DateTime ConnectPlusTimeStamp(ulong ts)
        {
            return ts >= MaxTimeStampMs ? DateTime.MaxValue : DateTime.UnixEpoch.AddMilliseconds(ts);
        }
    }
}
