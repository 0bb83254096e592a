/*
 * Builds the table skeleton of a DataSet: 25 nested table classes whose constructors pass through
 * KeyedDataTable, so each starts with hidden Int32 key columns only, plus fields for those tables
 * and for 28 relations. The msrp and sip tables carry only a counting key of their own. Five list
 * tables (userContacts, sipProxyServers, secureSipProxyServers, supportedContentTypes, timers)
 * carry both a counting key and a sip_Id link, and add links to any of those five, so keys can
 * nest three deep: sip, then a list table, then add. The remaining tables only link to msrp, to
 * sip, or, for license, to both. Each table class reads its key columns back by name through
 * properties that look them up on every call.
 */
namespace TalleNia.Konnetic {
    
    
    public partial class konneticSettings : global::System.Data.DataSet {
        
        /// <summary>
        /// One field for each of the 25 nested table classes below, named after the table name that
        /// class passes to its base constructor.
        /// </summary>
        private msrpDataTable tablemsrp;
        private licenseDataTable tablelicense;
        private maximumChunkSizeDataTable tablemaximumChunkSize;
        private successReportFrequencyDataTable tablesuccessReportFrequency;
        private sipDataTable tablesip;
        private defaultUserSipAddressDataTable tabledefaultUserSipAddress;
        private defaultTransportProtocolDataTable tabledefaultTransportProtocol;
        private defaultMaxForwardsDataTable tabledefaultMaxForwards;
        private userAgentDataTable tableuserAgent;
        private callIdHostTextDataTable tablecallIdHostText;
        private userContactsDataTable tableuserContacts;
        private addDataTable tableadd;
        private sipProxyServersDataTable tablesipProxyServers;
        private secureSipProxyServersDataTable tablesecureSipProxyServers;
        private elementTypeDataTable tableelementType;
        private supportedContentTypesDataTable tablesupportedContentTypes;
        private timersDataTable tabletimers;
        private supportedMethodsDataTable tablesupportedMethods;
        private supportedSchemeDataTable tablesupportedScheme;
        private supportedExtensionsDataTable tablesupportedExtensions;
        private supportedLanguagesDataTable tablesupportedLanguages;
        private supportedEncodingsDataTable tablesupportedEncodings;
        private requiredExtensionsDataTable tablerequiredExtensions;
        private messageLimitsDataTable tablemessageLimits;
        private transportLayerDataTable tabletransportLayer;
        /// <summary>
        /// There are 28 relation fields, one for each child key column the tables declare. Each
        /// name pairs a table that owns a counting key with one that holds the same column as a
        /// link, for example msrp's msrp_Id and license's msrp_Id.
        /// </summary>
        private global::System.Data.DataRelation relationmsrp_license;
        private global::System.Data.DataRelation relationsip_license;
        private global::System.Data.DataRelation relationmsrp_maximumChunkSize;
        private global::System.Data.DataRelation relationmsrp_successReportFrequency;
        private global::System.Data.DataRelation relationsip_defaultUserSipAddress;
        private global::System.Data.DataRelation relationsip_defaultTransportProtocol;
        private global::System.Data.DataRelation relationsip_defaultMaxForwards;
        private global::System.Data.DataRelation relationsip_userAgent;
        private global::System.Data.DataRelation relationsip_callIdHostText;
        private global::System.Data.DataRelation relationsip_userContacts;
        private global::System.Data.DataRelation relationuserContacts_add;
        private global::System.Data.DataRelation relationsipProxyServers_add;
        private global::System.Data.DataRelation relationsecureSipProxyServers_add;
        private global::System.Data.DataRelation relationsupportedContentTypes_add;
        private global::System.Data.DataRelation relationtimers_add;
        private global::System.Data.DataRelation relationsip_sipProxyServers;
        private global::System.Data.DataRelation relationsip_secureSipProxyServers;
        private global::System.Data.DataRelation relationsip_elementType;
        private global::System.Data.DataRelation relationsip_supportedContentTypes;
        private global::System.Data.DataRelation relationsip_timers;
        private global::System.Data.DataRelation relationsip_supportedMethods;
        private global::System.Data.DataRelation relationsip_supportedScheme;
        private global::System.Data.DataRelation relationsip_supportedExtensions;
        private global::System.Data.DataRelation relationsip_supportedLanguages;
        private global::System.Data.DataRelation relationsip_supportedEncodings;
        private global::System.Data.DataRelation relationsip_requiredExtensions;
        private global::System.Data.DataRelation relationsip_messageLimits;
        private global::System.Data.DataRelation relationsip_transportLayer;
        
        /// <summary>
        /// InitClass runs between BeginInit and EndInit, so the set stays in its ISupportInitialize
        /// initializing state while it is built; EndInit has to come last to leave that state.
        /// </summary>
        public konneticSettings() {
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }
        
        /// <summary>
        ///What every table of the set shares: its name, and its key columns, which are hidden Int32
        ///columns. A parent key counts up by itself and is unique; a child key holds its parent's
        ///value. A settings document adds the value columns when it is read with
        ///XmlReadMode.InferSchema.
        ///</summary>
        public abstract class KeyedDataTable : global::System.Data.DataTable {
            /// <summary>
            /// parentKey may be null, giving a table with no key of its own; childKeys may be
            /// empty, as for msrp and sip. Passing the same name twice makes Columns.Add throw a
            /// DuplicateNameException.
            /// </summary>
            protected KeyedDataTable(string tableName, string parentKey, params string[] childKeys) : base(tableName) {
                if ((parentKey != null)) {
                    // MappingType.Hidden keeps the key column out of the XML the set writes, so it
                    // exists only inside the DataSet.
                    global::System.Data.DataColumn column = new global::System.Data.DataColumn(parentKey, typeof(int), null, global::System.Data.MappingType.Hidden);
                    // AutoIncrement keeps the default seed 0 and step 1, so the first sip row gets
                    // sip_Id 0, the next 1, and so on.
                    column.AutoIncrement = true;
                    column.AllowDBNull = false;
                    // Together with AllowDBNull false, a row with a null or repeated parent key is
                    // rejected with a constraint exception.
                    column.Unique = true;
                    base.Columns.Add(column);
                }
                // Child key columns keep the DataColumn defaults: nullable, not unique and not
                // counting. Many rows can therefore share one parent value, and an add row can
                // leave four of its five links empty.
                for (int i = 0; (i < childKeys.Length); i = (i + 1)) {
                    base.Columns.Add(new global::System.Data.DataColumn(childKeys[i], typeof(int), null, global::System.Data.MappingType.Hidden));
                }
            }
            
            /// <summary>
            /// Does nothing: the column properties look columns up by name on each call instead of
            /// caching them, so there is nothing here to refresh.
            /// </summary>
            internal void InitVars() { }
        }
        
        public partial class msrpDataTable : KeyedDataTable {
            /// <summary>
            /// A root table: it owns msrp_Id, which license, maximumChunkSize and
            /// successReportFrequency rows hold as their link.
            /// </summary>
            public msrpDataTable() : base("msrp", "msrp_Id") { }
            /// <summary>
            /// Looks the column up by name on each call; the name matches the one the constructor
            /// added.
            /// </summary>
            public global::System.Data.DataColumn msrp_IdColumn { get { return base.Columns["msrp_Id"]; } }
        }
        
        public partial class licenseDataTable : KeyedDataTable {
            /// <summary>
            /// Has no key of its own and two links, so a license row can hang under an msrp row,
            /// under a sip row, or leave one link null.
            /// </summary>
            public licenseDataTable() : base("license", null, "msrp_Id", "sip_Id") { }
            public global::System.Data.DataColumn msrp_IdColumn { get { return base.Columns["msrp_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class maximumChunkSizeDataTable : KeyedDataTable {
            /// <summary>
            /// A leaf under msrp. With no parent key of its own, nothing else in the set can point
            /// to its rows.
            /// </summary>
            public maximumChunkSizeDataTable() : base("maximumChunkSize", null, "msrp_Id") { }
            public global::System.Data.DataColumn msrp_IdColumn { get { return base.Columns["msrp_Id"]; } }
        }
        
        public partial class successReportFrequencyDataTable : KeyedDataTable {
            public successReportFrequencyDataTable() : base("successReportFrequency", null, "msrp_Id") { }
            public global::System.Data.DataColumn msrp_IdColumn { get { return base.Columns["msrp_Id"]; } }
        }
        
        public partial class sipDataTable : KeyedDataTable {
            /// <summary>
            /// The second root table: its counting sip_Id is the link held by every other table
            /// here except msrp, maximumChunkSize, successReportFrequency and add.
            /// </summary>
            public sipDataTable() : base("sip", "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class defaultUserSipAddressDataTable : KeyedDataTable {
            /// <summary>
            /// A leaf under sip, keyed the same way as defaultTransportProtocol,
            /// defaultMaxForwards, userAgent and callIdHostText below.
            /// </summary>
            public defaultUserSipAddressDataTable() : base("defaultUserSipAddress", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class defaultTransportProtocolDataTable : KeyedDataTable {
            public defaultTransportProtocolDataTable() : base("defaultTransportProtocol", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class defaultMaxForwardsDataTable : KeyedDataTable {
            public defaultMaxForwardsDataTable() : base("defaultMaxForwards", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class userAgentDataTable : KeyedDataTable {
            public userAgentDataTable() : base("userAgent", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class callIdHostTextDataTable : KeyedDataTable {
            public callIdHostTextDataTable() : base("callIdHostText", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class userContactsDataTable : KeyedDataTable {
            /// <summary>
            /// A middle level: it links up to sip through sip_Id and owns userContacts_Id, which
            /// add rows hold. For example, rows 0 and 1 of userContacts may both hold sip_Id 0.
            /// </summary>
            public userContactsDataTable() : base("userContacts", "userContacts_Id", "sip_Id") { }
            public global::System.Data.DataColumn userContacts_IdColumn { get { return base.Columns["userContacts_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class addDataTable : KeyedDataTable {
            /// <summary>
            /// The only table with more than two links. It owns no key, so it is always the bottom
            /// level, and a row normally fills the one link of the list it belongs to.
            /// </summary>
            public addDataTable() : base("add", null, "userContacts_Id", "sipProxyServers_Id", "secureSipProxyServers_Id", "supportedContentTypes_Id", "timers_Id") { }
            public global::System.Data.DataColumn userContacts_IdColumn { get { return base.Columns["userContacts_Id"]; } }
            public global::System.Data.DataColumn sipProxyServers_IdColumn { get { return base.Columns["sipProxyServers_Id"]; } }
            public global::System.Data.DataColumn secureSipProxyServers_IdColumn { get { return base.Columns["secureSipProxyServers_Id"]; } }
            public global::System.Data.DataColumn supportedContentTypes_IdColumn { get { return base.Columns["supportedContentTypes_Id"]; } }
            public global::System.Data.DataColumn timers_IdColumn { get { return base.Columns["timers_Id"]; } }
        }
        
        public partial class sipProxyServersDataTable : KeyedDataTable {
            /// <summary>
            /// Same shape as userContacts: owns sipProxyServers_Id for its add rows and links up
            /// through sip_Id.
            /// </summary>
            public sipProxyServersDataTable() : base("sipProxyServers", "sipProxyServers_Id", "sip_Id") { }
            public global::System.Data.DataColumn sipProxyServers_IdColumn { get { return base.Columns["sipProxyServers_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class secureSipProxyServersDataTable : KeyedDataTable {
            /// <summary>
            /// Same shape as sipProxyServers, with its own counter, so its key values repeat those
            /// of sipProxyServers without clashing.
            /// </summary>
            public secureSipProxyServersDataTable() : base("secureSipProxyServers", "secureSipProxyServers_Id", "sip_Id") { }
            public global::System.Data.DataColumn secureSipProxyServers_IdColumn { get { return base.Columns["secureSipProxyServers_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class elementTypeDataTable : KeyedDataTable {
            /// <summary>
            /// A leaf under sip with only the sip_Id link.
            /// </summary>
            public elementTypeDataTable() : base("elementType", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedContentTypesDataTable : KeyedDataTable {
            /// <summary>
            /// Middle level: owns supportedContentTypes_Id for add rows and links to sip.
            /// </summary>
            public supportedContentTypesDataTable() : base("supportedContentTypes", "supportedContentTypes_Id", "sip_Id") { }
            public global::System.Data.DataColumn supportedContentTypes_IdColumn { get { return base.Columns["supportedContentTypes_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class timersDataTable : KeyedDataTable {
            /// <summary>
            /// Middle level: owns timers_Id for add rows and links to sip.
            /// </summary>
            public timersDataTable() : base("timers", "timers_Id", "sip_Id") { }
            public global::System.Data.DataColumn timers_IdColumn { get { return base.Columns["timers_Id"]; } }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedMethodsDataTable : KeyedDataTable {
            /// <summary>
            /// From here to the end every table is a leaf under sip, built with only the sip_Id
            /// link.
            /// </summary>
            public supportedMethodsDataTable() : base("supportedMethods", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedSchemeDataTable : KeyedDataTable {
            public supportedSchemeDataTable() : base("supportedScheme", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedExtensionsDataTable : KeyedDataTable {
            public supportedExtensionsDataTable() : base("supportedExtensions", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedLanguagesDataTable : KeyedDataTable {
            public supportedLanguagesDataTable() : base("supportedLanguages", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class supportedEncodingsDataTable : KeyedDataTable {
            public supportedEncodingsDataTable() : base("supportedEncodings", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class requiredExtensionsDataTable : KeyedDataTable {
            public requiredExtensionsDataTable() : base("requiredExtensions", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class messageLimitsDataTable : KeyedDataTable {
            /// <summary>
            /// A leaf under sip; no other table links to it.
            /// </summary>
            public messageLimitsDataTable() : base("messageLimits", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
        
        public partial class transportLayerDataTable : KeyedDataTable {
            /// <summary>
            /// The last leaf under sip, with the same single hidden link column as the leaves
            /// before it.
            /// </summary>
            public transportLayerDataTable() : base("transportLayer", null, "sip_Id") { }
            public global::System.Data.DataColumn sip_IdColumn { get { return base.Columns["sip_Id"]; } }
        }
    }
}
