using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using XriConfigurationLib;
using TalleNia.Xrc.Site;

namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public class XrcTcGroupListReg : XrcTcMsg
    {
        public int SiteId { get; set; }
        /// <summary>
        /// Indicates if this message is registering or
        /// deregistering the create or delete of an object
        /// </summary>
        public RegOperation RegOperation { get; set; }
        /// <summary>
        /// Timestamp of the time the object was updated
        /// </summary>
        public long Timestamp;
        /// <summary>
        /// Contains the group being registered
        /// </summary>
        public XriUnit Unit = new XriUnit();
        /// <summary>
        /// Contains the list of updated/deleted groups
        /// </summary>
        public List<XriUnit> GroupList = new List<XriUnit>();

        public override XrcTcMsgOpCode OpCode
        {
            get { return XrcTcMsgOpCode.GroupListReg; }
        }

        public override byte[] EncodeBody()
        {
            MemoryStream str = new MemoryStream();
            str.WriteByte((byte)RegOperation);
            // SiteId is narrowed to 16 bits, so ids above 65535 wrap and would not survive a round
            // trip.
            ByteShift.PutUshort((ushort)SiteId, str);
            ByteShift.PutUlong((ulong)Timestamp, str);
            // The count is 16 bits, so a list longer than 65535 groups would encode the wrong
            // count before writing all units.
            ByteShift.PutUshort((ushort)GroupList.Count, str);
            foreach (XriUnit unit in GroupList)
            {
                unit.Encode(str);
            }
            return str.ToArray();
        }

        public override void Decode(Stream str)
        {
            // The base header is read first, and the fields follow in the same order EncodeBody
            // writes them: operation byte, site id, timestamp, count, then units.
            base.Decode(str);
            RegOperation = (RegOperation)str.ReadByte();
            SiteId = ByteShift.GetUshort(str);
            Timestamp = (long)ByteShift.GetUlong(str);
            int groupCount = ByteShift.GetUshort(str);
            for (int i = 0; i < groupCount; i++)
            {
                XriUnit unit = new XriUnit();
                unit.Decode(str);
                // Units are appended, so decoding into a message that already holds groups keeps
                // the old entries.
                GroupList.Add(unit);
            }
        }


    }
}
