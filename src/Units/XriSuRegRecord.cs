/*
 * Tracks which site a subscriber unit is registered at, and the timestamp of that registration,
 * for lookup under a string key. Register always records the new site and timestamp. Before doing
 * so, it logs an error when the stamp's year lies more than ten years from the local clock's year.
 * Deregister clears the site only when the call comes from the recorded site and carries a stamp
 * no older than the recorded one, so an out-of-order deregistration cannot undo a later
 * registration.
 */
using TalleNia.Xrc.Site;
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using TridentCommon.Threading;

namespace TalleNia.Units
{
    public class XriSuRegRecord : XriUnitRegRecord
    {
        private XrcSite registeredSite = null;

        /// <summary>
        /// Builds the key from the unit id with a fixed prefix; for example, id 42 gives "SU_42".
        /// </summary>
        public static String MakeKey(int id)
        {
            return "SU_" + id;
        }

        public override string Key
        {
            get
            {
                return MakeKey(Id);
            }
        }

        public XrcSite RegisteredSite
        {
            get { return registeredSite; }
            // Every assignment refreshes LastRegistrationReceivedUtc with the current UTC tick
            // count, including the null written on deregistration.
            set{
                registeredSite = value;
                LastRegistrationReceivedUtc = DateTime.UtcNow.Ticks;
            }
        }

        public Int64 LastRegistrationReceivedUtc { get; private set; }
        public Int64 RegistrationTimestamp { get; set; }

        public override void Register(XrcSite site, Int64 timestamp)
        {
            /*At one point we were getting messsed up regs from somewhere so whenever we get a reg 
              with a timestamp generated more than a decade from now, log it so we can find it.*/
            var fromDate = TridentCommon.TridentConvert.ConnectPlusTimeStamp((UInt64)timestamp);
            var now = DateTime.Now;
            // Only calendar years are compared: a stamp whose year is eleven away from the current
            // year is logged, and one ten away is not. The registration is recorded either way.
            if (Math.Abs(now.Year - fromDate.Year) > 10)
            {
                Util.XriDebug.GetInstance().LogLine(Util.DebugLvl.XRI_ERR, 
                    "Detected registration more than a decade from now!! SU:{0} Last Recorded Time Stamp:{1} ({2}) This Reg Time Stamp {3} ({4})  From site:  {5}"
                    , Id
                    , RegistrationTimestamp
                    , RegistrationTimestamp != 0
                        ? TridentCommon.TridentConvert.ConnectPlusTimeStamp((UInt64)RegistrationTimestamp).ToString(System.Globalization.CultureInfo.InvariantCulture)
                        : "never"
                    , timestamp
                    , fromDate
                    , site.SiteId);
            }

            RegisteredSite = site;
            this.RegistrationTimestamp = timestamp;
        }

        public override void Deregister(XrcSite site, Int64 timestamp)
        {
            // A deregistration from any site other than the recorded one is ignored entirely, and
            // the range check is skipped too.
            if (site == this.RegisteredSite)
            {
                var fromDate = TridentCommon.TridentConvert.ConnectPlusTimeStamp((UInt64)timestamp);
                var now = DateTime.Now;
                if (Math.Abs(now.Year - fromDate.Year) > 10)
                {
                    Util.XriDebug.GetInstance().LogLine(Util.DebugLvl.XRI_ERR, "Detected deregistration more than a decade from now!! SU:{0} Last Recorded Time Stamp:{1} ({2}) This Reg Time Stamp {3} ({4})  From site:  {5}"
                        , Id
                        , RegistrationTimestamp
                        , RegistrationTimestamp != 0
                            ? TridentCommon.TridentConvert.ConnectPlusTimeStamp((UInt64)RegistrationTimestamp).ToString(System.Globalization.CultureInfo.InvariantCulture)
                            : "never"
                        , timestamp
                        , fromDate
                        , site.SiteId);
                }

                // Stale deregistrations are dropped: with a recorded stamp of 200, a
                // deregistration stamped 150 is ignored, while one stamped 200 or 250 clears the
                // site and stores the new stamp.
                if (this.RegistrationTimestamp <= timestamp)
                {
                    this.RegisteredSite = null;
                    this.RegistrationTimestamp = timestamp;
                }
            }
        }

        public override void Deregister(XrcSite site)
        {
            // Passes the recorded stamp, so the stamp check in the overload always passes and only
            // the site match decides.
            Deregister(site, this.RegistrationTimestamp);
        }

        public override bool IsRegistered()
        {
            return RegisteredSite != null;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append(String.Format("SU:{0} Reg Site:{1}", Id, RegisteredSite != null ? RegisteredSite.Key : "None."));
            return str.ToString();
        }
    }
}
