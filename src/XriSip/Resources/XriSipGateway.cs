/*
 * Tracks the SIP sessions assigned to one gateway and admits a new one only while the gateway is
 * online and below the controller-wide call limit. Assign, Free, IsAvailable and IsIncall all work
 * on activeSessionList under a lock on that list. Free throws XriSessionNotBoundToResource for a
 * session this gateway does not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XriConfigurationLib;
using TalleNia.Util;

namespace TalleNia.XriSip.Resources
{
    public class XriSipGateway : XriSipBaseResource
    {
        private List<SipSession> activeSessionList = new List<SipSession>();

        public XriSipGateway(string host, int port)
            : base(host, port)
        {
        }

        /// <summary>
        /// Check to see if there is capacity to take this call.  If the device is online and there
        /// is capacity for another call, this method will return true.
        /// </summary>
        /// <returns></returns>
        public override bool IsAvailable()
        {
            lock (activeSessionList)
            {
                // The limit is read from the XriController singleton on every check. For example,
                // with TotalCallsAllowed at 4 and 3 sessions held, the gateway is available; at 4
                // sessions it is not.
                if (IsOnline && activeSessionList.Count < XriController.GetInstance().TotalCallsAllowed)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check to see if any sessions have been assigned to this gateway.
        /// </summary>
        /// <returns></returns>
        public override bool IsIncall()
        {
            bool retVal = false;

            lock (activeSessionList)
            {
                retVal = (activeSessionList.Count > 0);
            }

            return retVal;
        }

        public override XriSipResourceType GetSrType()
        {
            return XriSipResourceType.GatewayResource;
        }

        public override bool Assign(SipSession session)
        {
            lock (activeSessionList)
            {
                // IsAvailable takes the same lock again, which is allowed because Monitor locks
                // are re-entrant on the same thread. The check and the Add therefore happen as one
                // step, so two callers cannot both take the last slot.
                if ( IsAvailable() )
                {
                    activeSessionList.Add(session);
                    return true;
                }
            }

            return false;
        }

        public override void Free(SipSession session)
        {
            lock (activeSessionList)
            {
                // Checking Contains first turns a double free, or a free on the wrong gateway,
                // into an exception instead of a silent no-op.
                if (activeSessionList.Contains(session))
                {
                    activeSessionList.Remove(session);
                }
                else
                {
                    throw new XriSessionNotBoundToResource("Error!  Session did not exist for this " +
                                                            "resource!");
                }
            }
        }

        public override string ToString()
        {
            return string.Format("SIP Gateway Resource Host:{0}, Port {1}, Sessions Assigned:{2}, " +
                                  "IsAvailable:{3}, IsOnline:{4}, SipEndpoint:{5}",
                                  Host, Port, activeSessionList.Count, IsAvailable(),
                                  IsOnline, SipEndPoint.ToString());
        }
    }

    /// <summary>
    /// Raised by Free when the session is not in this gateway's active list.
    /// </summary>
    public class XriSessionNotBoundToResource : Exception
    {
        public XriSessionNotBoundToResource() 
            : base() { }
        public XriSessionNotBoundToResource(string message)
            : base(message) { }
    }
}
