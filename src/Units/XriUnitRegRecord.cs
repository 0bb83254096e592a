using TalleNia.Xrc.Site;

namespace TalleNia.Units
{
    /// <summary>
    /// Where a unit is registered: the site(s) that hold it, with the timestamps that sites sent.
    /// </summary>
    public abstract class XriUnitRegRecord
    {
        public int Id { get; set; }

        public abstract string Key { get; }

        public abstract void Register(XrcSite site, long timestamp);

        public abstract void Deregister(XrcSite site, long timestamp);

        /// <summary>
        /// Used when the site itself is gone.
        /// </summary>
        public abstract void Deregister(XrcSite site);

        public abstract bool IsRegistered();
    }
}
