using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalleNia.Xrc.Site;

namespace TalleNia.Units
{
    /// <summary>
    /// This class is a record of the number of sites that have this group configured
    /// </summary>
    public class XriGroupRegRecord : XriUnitRegRecord
    {
        /// <summary>
        /// Registered sites with the timestamp that the site updated this group
        /// </summary>
        Dictionary<string, SiteRegistrationRecord> registeredSites = new Dictionary<string,SiteRegistrationRecord>();
        
        public static string MakeKey(int id)
        {
            // Group keys carry a "GRP_" prefix, for example id 42 gives "GRP_42".
            return "GRP_" + id;
        }

        public override string Key
        {
            get { return MakeKey(Id); }
        }

        /// <summary>
        /// This overload ignores timestamps, so it removes the site even if it
        /// registered more recently.
        /// </summary>
        public override void Deregister(XrcSite site)
        {
            lock (registeredSites)
            {
                if (registeredSites.ContainsKey(site.Key))
                {
                    registeredSites.Remove(site.Key);
                }
            }
        }

        /// <summary>
        /// Gives a list of the registered sites.
        /// </summary>
        public List<XrcSite> RegisteredSites
        {
            get
            {
                List<XrcSite> retVal = new List<XrcSite>();

                // The copy is built under the lock so callers can iterate it while other threads
                // register or deregister sites.
                lock (registeredSites)
                {
                    foreach (SiteRegistrationRecord rec in registeredSites.Values)
                    {
                        retVal.Add(rec.Site);
                    }
                }

                return retVal;
            }
        }

        public override void Register(XrcSite site, long timestamp)
        {
            SiteRegistrationRecord rec;

            lock (registeredSites)
            {
                // A site that is already present keeps its record; only its timestamp is replaced,
                // so duplicates never add a second entry.
                if (!registeredSites.TryGetValue(site.Key, out rec))
                {
                    // this site doesn't know about this group
                    rec = new SiteRegistrationRecord(site, timestamp);
                    registeredSites.Add(site.Key, rec);
                }

                // Overwritten even when the incoming timestamp is older than the stored one.
                rec.RegistrationTimestamp = timestamp;
            }
        }

        public override void Deregister(XrcSite site, long timestamp)
        {
            SiteRegistrationRecord rec;

            lock (registeredSites)
            {
                if (registeredSites.TryGetValue(site.Key, out rec))
                {
                    // Only a deregistration strictly newer than the last registration removes the
                    // site; an equal or older timestamp is ignored, so a late message cannot undo
                    // a newer registration.
                    if (timestamp > rec.RegistrationTimestamp)
                    {
                        registeredSites.Remove(site.Key);
                    }
                }
            }
        }

        public override bool IsRegistered()
        {
            bool retVal = false;

            lock (registeredSites)
            {
                // A group counts as registered while at least one site holds it.
                retVal = registeredSites.Count > 0;
            }

            return retVal;
        }

        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            buff.Append(string.Format("Group: {0} Registered Sites:", Id ));
            lock (registeredSites)
            {
                foreach (SiteRegistrationRecord rec in registeredSites.Values)
                {
                    buff.Append(rec.Site.Key + ", ");
                }
            }
            return buff.ToString();

        }
    }
}
