/*
 * Tests for the typed konneticSettings dataset. Read loads a small sip document with an inferred
 * schema. The first test walks the nested rows through relations named parent_child and checks
 * that WriteXml gives back the same document. The second checks that deleting the sip row cascades
 * to its children and that a row without a parent is refused.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TalleNia.Konnetic;
using Xunit;

namespace Xri.Tests
{
    public class SettingsDataSetTests
    {
        /// <summary>
        /// Three add lists sit under different parents but all land in one add table: 1 contact + 1
        /// proxy + 2 timers = 4 rows.
        /// </summary>
        private const string Document =
            "<konneticSettings><sip>"
            + "<userContacts><add name=\"xri\" value=\"sip:xri@127.0.0.1\" /></userContacts>"
            + "<sipProxyServers><add host=\"127.0.0.1\" port=\"5060\" /></sipProxyServers>"
            + "<timers><add name=\"T1\" value=\"500\" /><add name=\"T2\" value=\"4000\" /></timers>"
            + "</sip></konneticSettings>";

        private static konneticSettings Read()
        {
            var settings = new konneticSettings();
            settings.ReadXml(new StringReader(Document), XmlReadMode.InferSchema);
            return settings;
        }

        [Fact]
        public void Document_FillsTheTablesUnderTheirParents()
        {
            var settings = Read();
            // The typed dataset defines 25 tables, more than this document fills.
            Assert.Equal(25, settings.Tables.Count);
            var sip = settings.Tables["sip"].Rows.Cast<DataRow>().Single();
            var contacts = sip.GetChildRows("sip_userContacts").Single();
            Assert.Equal("sip:xri@127.0.0.1", contacts.GetChildRows("userContacts_add").Single()["value"]);
            var proxy = sip.GetChildRows("sip_sipProxyServers").Single().GetChildRows("sipProxyServers_add").Single();
            Assert.Equal("5060", proxy["port"]);
            var timers = sip.GetChildRows("sip_timers").Single().GetChildRows("timers_add");
            Assert.Equal(new[] { "T1", "T2" }, timers.Select(row => (string)row["name"]));
            // Walking up from a timer through timers_add and then sip_timers must reach the very
            // same sip row object.
            Assert.Same(sip, timers[0].GetParentRow("timers_add").GetParentRow("sip_timers"));

            var written = new StringWriter();
            settings.WriteXml(written);
            // Both sides go through XElement.ToString, so only elements, attributes and values
            // must match, not the formatting.
            Assert.Equal(XElement.Parse(Document).ToString(), XElement.Parse(written.ToString()).ToString());
        }

        [Fact]
        public void Constraints_CascadeDeletesAndRefuseOrphans()
        {
            var settings = Read();
            Assert.Equal(4, settings.Tables["add"].Select().Length);
            settings.Tables["sip"].Rows[0].Delete();
            // Deleting the one sip row cascades through every level, including the add rows held
            // by the grandchild tables.
            Assert.Empty(settings.Tables["add"].Select());
            Assert.Empty(settings.Tables["timers"].Select());

            var orphan = settings.Tables["timers"].NewRow();
            // sip_Id links timers to sip, and no sip row carries 99, so the constraint must refuse
            // the add.
            orphan["sip_Id"] = 99;
            Assert.Throws<InvalidConstraintException>(() => settings.Tables["timers"].Rows.Add(orphan));
        }
    }
}
