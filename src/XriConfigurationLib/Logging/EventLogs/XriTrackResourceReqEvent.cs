using System;

namespace XriConfigurationLib.Logging.EventLogs
{
    /// <summary>
    /// A site answered a call request as pending: it had no resource for the target then.
    /// </summary>
    public class XriTrackResourceReqEvent
    {
        public int SiteId { get; set; }

        public int TargetId { get; set; }

        public DateTime Time { get; set; }
    }
}
