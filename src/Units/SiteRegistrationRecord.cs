using TalleNia.Xrc.Site;

namespace TalleNia.Units
{
    /// <summary>
    /// One site that holds a unit, and the timestamp of its last registration of it.
    /// </summary>
    public class SiteRegistrationRecord
    {
        public SiteRegistrationRecord(XrcSite site, long timestamp)
        {
            this.Site = site;
            this.RegistrationTimestamp = timestamp;
        }

        public XrcSite Site { get; private set; }

        public long RegistrationTimestamp { get; set; }
    }
}
