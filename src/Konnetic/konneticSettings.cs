/*
 * Builds the table layout of a typed DataSet that holds settings in two trees, one rooted at the
 * msrp table and one at the sip table. InitClass first sets the set's name, culture, constraint
 * checking and serialization mode. It then creates one typed table per settings element and adds
 * each to Tables, ties child tables to their parents with cascading foreign keys, and finally adds
 * a nested DataRelation over each of those column pairs so XML written from the set keeps the
 * parent-child shape. Tables must already be in the set before any constraint or relation names
 * their columns, so these phases cannot be swapped.
 */
namespace TalleNia.Konnetic {
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("konneticSettings")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class konneticSettings : global::System.Data.DataSet {
        /// <summary>
        /// Fills the typed table and relation fields that the rest of the class reads. It works
        /// only on an empty set: each table is created fresh and added by reference, and each
        /// constraint and relation points at the columns of those exact table objects, so the
        /// fields and the contents of Tables stay the same instances.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        private void InitClass() {
            // The set's name is used as the root element name when the set is written as XML, and
            // it matches the root named in the class attributes.
            this.DataSetName = "konneticSettings";
            // An empty prefix means elements are written without a namespace prefix.
            this.Prefix = "";
            // A fixed en-US culture makes string comparison, sorting and expression evaluation
            // inside the set behave the same on every machine, whatever culture the process runs
            // under.
            this.Locale = new global::System.Globalization.CultureInfo("en-US");
            // With constraints enforced, an edit that leaves a child row pointing at a missing
            // parent throws at once. It does not wait until checking is turned back on.
            this.EnforceConstraints = true;
            // IncludeSchema makes serialized copies of the set carry the table, constraint and
            // relation definitions along with the rows.
            this.SchemaSerializationMode = global::System.Data.SchemaSerializationMode.IncludeSchema;
            // Each table is created and added to Tables in turn, and the order here is the order
            // in Tables. Every table must be in the set before the constraints and relations below
            // refer to its columns.
            this.tablemsrp = new msrpDataTable();
            base.Tables.Add(this.tablemsrp);
            // license is the one table that hangs off both roots. It holds an msrp_Id and a sip_Id
            // column, and each is tied to a different parent below.
            this.tablelicense = new licenseDataTable();
            base.Tables.Add(this.tablelicense);
            // maximumChunkSize and successReportFrequency hang off msrp only.
            this.tablemaximumChunkSize = new maximumChunkSizeDataTable();
            base.Tables.Add(this.tablemaximumChunkSize);
            this.tablesuccessReportFrequency = new successReportFrequencyDataTable();
            base.Tables.Add(this.tablesuccessReportFrequency);
            // sip is the second root. It is never on the child side of any key below, and most of
            // the remaining tables are its direct children.
            this.tablesip = new sipDataTable();
            base.Tables.Add(this.tablesip);
            this.tabledefaultUserSipAddress = new defaultUserSipAddressDataTable();
            base.Tables.Add(this.tabledefaultUserSipAddress);
            this.tabledefaultTransportProtocol = new defaultTransportProtocolDataTable();
            base.Tables.Add(this.tabledefaultTransportProtocol);
            this.tabledefaultMaxForwards = new defaultMaxForwardsDataTable();
            base.Tables.Add(this.tabledefaultMaxForwards);
            this.tableuserAgent = new userAgentDataTable();
            base.Tables.Add(this.tableuserAgent);
            this.tablecallIdHostText = new callIdHostTextDataTable();
            base.Tables.Add(this.tablecallIdHostText);
            // userContacts sits in the middle of the tree: it is a child of sip and also a parent
            // of add.
            this.tableuserContacts = new userContactsDataTable();
            base.Tables.Add(this.tableuserContacts);
            // add never appears on the parent side of any key below. It is the shared child of
            // five list tables: userContacts, sipProxyServers, secureSipProxyServers,
            // supportedContentTypes and timers, each linked through its own id column in add.
            this.tableadd = new addDataTable();
            base.Tables.Add(this.tableadd);
            // sipProxyServers, secureSipProxyServers, supportedContentTypes and timers, like
            // userContacts, are children of sip that also act as parents of add.
            this.tablesipProxyServers = new sipProxyServersDataTable();
            base.Tables.Add(this.tablesipProxyServers);
            this.tablesecureSipProxyServers = new secureSipProxyServersDataTable();
            base.Tables.Add(this.tablesecureSipProxyServers);
            this.tableelementType = new elementTypeDataTable();
            base.Tables.Add(this.tableelementType);
            this.tablesupportedContentTypes = new supportedContentTypesDataTable();
            base.Tables.Add(this.tablesupportedContentTypes);
            this.tabletimers = new timersDataTable();
            base.Tables.Add(this.tabletimers);
            this.tablesupportedMethods = new supportedMethodsDataTable();
            base.Tables.Add(this.tablesupportedMethods);
            this.tablesupportedScheme = new supportedSchemeDataTable();
            base.Tables.Add(this.tablesupportedScheme);
            this.tablesupportedExtensions = new supportedExtensionsDataTable();
            base.Tables.Add(this.tablesupportedExtensions);
            this.tablesupportedLanguages = new supportedLanguagesDataTable();
            base.Tables.Add(this.tablesupportedLanguages);
            this.tablesupportedEncodings = new supportedEncodingsDataTable();
            base.Tables.Add(this.tablesupportedEncodings);
            this.tablerequiredExtensions = new requiredExtensionsDataTable();
            base.Tables.Add(this.tablerequiredExtensions);
            this.tablemessageLimits = new messageLimitsDataTable();
            base.Tables.Add(this.tablemessageLimits);
            // transportLayer is the last table added, so it is last in Tables. The constraint
            // phase starts only after this line, once every table exists.
            this.tabletransportLayer = new transportLayerDataTable();
            base.Tables.Add(this.tabletransportLayer);
            // One variable is reused for every constraint. Each assignment builds a new object,
            // and setting its rules after Constraints.Add changes the object already held in the
            // child table's collection.
            System.Data.ForeignKeyConstraint fkc;
            // msrp_license ties license.msrp_Id to msrp.msrp_Id. The constraint is stored on the
            // child table, the side that holds the foreign key.
            fkc = new System.Data.ForeignKeyConstraint("msrp_license", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablelicense.msrp_IdColumn});
            this.tablelicense.Constraints.Add(fkc);
            // With AcceptRejectRule.None, accepting or rejecting changes on a parent row does not
            // carry over to its child rows; their pending changes are left as they are.
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            // With cascade on delete and update, removing an msrp row also deletes its license
            // rows, and changing an msrp_Id value rewrites the matching child keys. No child is
            // left pointing at a missing parent under the enforced constraints.
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // This second foreign key on license points at sip. A foreign key check skips rows
            // whose key column is null. So a license row with only msrp_Id filled passes this
            // constraint, and one with only sip_Id filled passes the one above.
            fkc = new System.Data.ForeignKeyConstraint("sip_license", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablelicense.sip_IdColumn});
            this.tablelicense.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // msrp's remaining two children follow the same pattern: same column name on both
            // sides, cascading on delete and update, no accept/reject cascade.
            fkc = new System.Data.ForeignKeyConstraint("msrp_maximumChunkSize", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablemaximumChunkSize.msrp_IdColumn});
            this.tablemaximumChunkSize.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("msrp_successReportFrequency", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesuccessReportFrequency.msrp_IdColumn});
            this.tablesuccessReportFrequency.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // From here, the direct children of sip share one shape. The child's sip_Id column
            // points at sip.sip_Id, with the same cascade rules, so deleting one sip row clears
            // every row hanging under it.
            fkc = new System.Data.ForeignKeyConstraint("sip_defaultUserSipAddress", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultUserSipAddress.sip_IdColumn});
            this.tabledefaultUserSipAddress.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_defaultTransportProtocol", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultTransportProtocol.sip_IdColumn});
            this.tabledefaultTransportProtocol.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_defaultMaxForwards", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultMaxForwards.sip_IdColumn});
            this.tabledefaultMaxForwards.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_userAgent", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableuserAgent.sip_IdColumn});
            this.tableuserAgent.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_callIdHostText", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablecallIdHostText.sip_IdColumn});
            this.tablecallIdHostText.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // userContacts is tied to sip here, and just below it becomes a parent in turn, so it
            // carries both a sip_Id and its own userContacts_Id.
            fkc = new System.Data.ForeignKeyConstraint("sip_userContacts", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableuserContacts.sip_IdColumn});
            this.tableuserContacts.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // This is the first of five foreign keys placed on add, one per parent list, each
            // through its own id column. A row with only one of these columns filled passes the
            // other four checks, because null keys are skipped.
            fkc = new System.Data.ForeignKeyConstraint("userContacts_add", new System.Data.DataColumn[] {
                        this.tableuserContacts.userContacts_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.userContacts_IdColumn});
            this.tableadd.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // The same rules apply here, linking add.sipProxyServers_Id to the proxy list it
            // belongs to.
            fkc = new System.Data.ForeignKeyConstraint("sipProxyServers_add", new System.Data.DataColumn[] {
                        this.tablesipProxyServers.sipProxyServers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.sipProxyServers_IdColumn});
            this.tableadd.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // The secure proxy list is a separate parent with its own id column in add, so its
            // entries never collide with those of the plain proxy list.
            fkc = new System.Data.ForeignKeyConstraint("secureSipProxyServers_add", new System.Data.DataColumn[] {
                        this.tablesecureSipProxyServers.secureSipProxyServers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.secureSipProxyServers_IdColumn});
            this.tableadd.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // add.supportedContentTypes_Id links an add row to the content types list.
            fkc = new System.Data.ForeignKeyConstraint("supportedContentTypes_add", new System.Data.DataColumn[] {
                        this.tablesupportedContentTypes.supportedContentTypes_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.supportedContentTypes_IdColumn});
            this.tableadd.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // This is the last key on add. With it, five constraints sit in add's collection, and
            // each cascades deletes from its own parent.
            fkc = new System.Data.ForeignKeyConstraint("timers_add", new System.Data.DataColumn[] {
                        this.tabletimers.timers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.timers_IdColumn});
            this.tableadd.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // sipProxyServers is itself a child of sip, so a delete chains. Removing a sip row
            // deletes its sipProxyServers rows, and each of those deletes its add rows through
            // sipProxyServers_add. The same chain runs through secureSipProxyServers,
            // supportedContentTypes, timers and userContacts.
            fkc = new System.Data.ForeignKeyConstraint("sip_sipProxyServers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesipProxyServers.sip_IdColumn});
            this.tablesipProxyServers.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // Like the plain list, the secure proxy list hangs off sip and passes deletes on to
            // add.
            fkc = new System.Data.ForeignKeyConstraint("sip_secureSipProxyServers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesecureSipProxyServers.sip_IdColumn});
            this.tablesecureSipProxyServers.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_elementType", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableelementType.sip_IdColumn});
            this.tableelementType.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // supportedContentTypes is the third sip child that also feeds add, through the
            // supportedContentTypes_add key above.
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedContentTypes", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedContentTypes.sip_IdColumn});
            this.tablesupportedContentTypes.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // timers is the last sip child that is also a parent of add.
            fkc = new System.Data.ForeignKeyConstraint("sip_timers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabletimers.sip_IdColumn});
            this.tabletimers.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // The sip children from here down have no children of their own, so a delete stops at
            // them.
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedMethods", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedMethods.sip_IdColumn});
            this.tablesupportedMethods.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedScheme", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedScheme.sip_IdColumn});
            this.tablesupportedScheme.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedExtensions", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedExtensions.sip_IdColumn});
            this.tablesupportedExtensions.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedLanguages", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedLanguages.sip_IdColumn});
            this.tablesupportedLanguages.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_supportedEncodings", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedEncodings.sip_IdColumn});
            this.tablesupportedEncodings.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_requiredExtensions", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablerequiredExtensions.sip_IdColumn});
            this.tablerequiredExtensions.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            fkc = new System.Data.ForeignKeyConstraint("sip_messageLimits", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablemessageLimits.sip_IdColumn});
            this.tablemessageLimits.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // transportLayer closes the constraint phase. Every parent-child pair now has a
            // foreign key, and the relations below reuse the same column pairs.
            fkc = new System.Data.ForeignKeyConstraint("sip_transportLayer", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabletransportLayer.sip_IdColumn});
            this.tabletransportLayer.Constraints.Add(fkc);
            fkc.AcceptRejectRule = System.Data.AcceptRejectRule.None;
            fkc.DeleteRule = System.Data.Rule.Cascade;
            fkc.UpdateRule = System.Data.Rule.Cascade;
            // Relations are built only after all constraints. The false argument stops each
            // relation from creating constraints of its own, because the foreign keys above
            // already hold the cascade rules for the same columns.
            this.relationmsrp_license = new System.Data.DataRelation("msrp_license", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablelicense.msrp_IdColumn}, false);
            // With Nested set, license rows are written as child elements inside their msrp
            // element when the set is saved as XML, not as separate top-level elements. This first
            // parent of license can be nested before the relation is added.
            this.relationmsrp_license.Nested = true;
            this.Relations.Add(this.relationmsrp_license);
            // License has two nested parents, msrp and sip. When written as XML, a license row is
            // placed under whichever parent its filled key points to. A second nested parent is
            // set only once its relation is in the set: before that, its foreign key has no
            // relation, and the set refuses a second nesting.
            this.relationsip_license = new System.Data.DataRelation("sip_license", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablelicense.sip_IdColumn}, false);
            this.Relations.Add(this.relationsip_license);
            this.relationsip_license.Nested = true;
            // msrp's two single-parent children are nested and then added, so each is written
            // inside its msrp element.
            this.relationmsrp_maximumChunkSize = new System.Data.DataRelation("msrp_maximumChunkSize", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablemaximumChunkSize.msrp_IdColumn}, false);
            this.relationmsrp_maximumChunkSize.Nested = true;
            this.Relations.Add(this.relationmsrp_maximumChunkSize);
            this.relationmsrp_successReportFrequency = new System.Data.DataRelation("msrp_successReportFrequency", new System.Data.DataColumn[] {
                        this.tablemsrp.msrp_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesuccessReportFrequency.msrp_IdColumn}, false);
            this.relationmsrp_successReportFrequency.Nested = true;
            this.Relations.Add(this.relationmsrp_successReportFrequency);
            // Each direct child of sip from here down has only one parent. Nested can therefore be
            // set before Relations.Add, in the same order as for the msrp children.
            this.relationsip_defaultUserSipAddress = new System.Data.DataRelation("sip_defaultUserSipAddress", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultUserSipAddress.sip_IdColumn}, false);
            this.relationsip_defaultUserSipAddress.Nested = true;
            this.Relations.Add(this.relationsip_defaultUserSipAddress);
            this.relationsip_defaultTransportProtocol = new System.Data.DataRelation("sip_defaultTransportProtocol", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultTransportProtocol.sip_IdColumn}, false);
            this.relationsip_defaultTransportProtocol.Nested = true;
            this.Relations.Add(this.relationsip_defaultTransportProtocol);
            this.relationsip_defaultMaxForwards = new System.Data.DataRelation("sip_defaultMaxForwards", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabledefaultMaxForwards.sip_IdColumn}, false);
            this.relationsip_defaultMaxForwards.Nested = true;
            this.Relations.Add(this.relationsip_defaultMaxForwards);
            this.relationsip_userAgent = new System.Data.DataRelation("sip_userAgent", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableuserAgent.sip_IdColumn}, false);
            this.relationsip_userAgent.Nested = true;
            this.Relations.Add(this.relationsip_userAgent);
            this.relationsip_callIdHostText = new System.Data.DataRelation("sip_callIdHostText", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablecallIdHostText.sip_IdColumn}, false);
            this.relationsip_callIdHostText.Nested = true;
            this.Relations.Add(this.relationsip_callIdHostText);
            // userContacts is nested under sip, and the relation below nests add under
            // userContacts. An add row reached this way is written two levels below its sip
            // element: sip, then userContacts, then add.
            this.relationsip_userContacts = new System.Data.DataRelation("sip_userContacts", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableuserContacts.sip_IdColumn}, false);
            this.relationsip_userContacts.Nested = true;
            this.Relations.Add(this.relationsip_userContacts);
            // userContacts_add is the first nested relation onto add, so, like msrp_license, it is
            // nested before it is added.
            this.relationuserContacts_add = new System.Data.DataRelation("userContacts_add", new System.Data.DataColumn[] {
                        this.tableuserContacts.userContacts_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.userContacts_IdColumn}, false);
            this.relationuserContacts_add.Nested = true;
            this.Relations.Add(this.relationuserContacts_add);
            // This relation and the next three give add further nested parents. Each is added to
            // Relations first and nested after, following the same rule as sip_license. Swapping
            // the two steps in any of them would break that rule.
            this.relationsipProxyServers_add = new System.Data.DataRelation("sipProxyServers_add", new System.Data.DataColumn[] {
                        this.tablesipProxyServers.sipProxyServers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.sipProxyServers_IdColumn}, false);
            this.Relations.Add(this.relationsipProxyServers_add);
            this.relationsipProxyServers_add.Nested = true;
            this.relationsecureSipProxyServers_add = new System.Data.DataRelation("secureSipProxyServers_add", new System.Data.DataColumn[] {
                        this.tablesecureSipProxyServers.secureSipProxyServers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.secureSipProxyServers_IdColumn}, false);
            this.Relations.Add(this.relationsecureSipProxyServers_add);
            this.relationsecureSipProxyServers_add.Nested = true;
            this.relationsupportedContentTypes_add = new System.Data.DataRelation("supportedContentTypes_add", new System.Data.DataColumn[] {
                        this.tablesupportedContentTypes.supportedContentTypes_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.supportedContentTypes_IdColumn}, false);
            this.Relations.Add(this.relationsupportedContentTypes_add);
            this.relationsupportedContentTypes_add.Nested = true;
            this.relationtimers_add = new System.Data.DataRelation("timers_add", new System.Data.DataColumn[] {
                        this.tabletimers.timers_IdColumn}, new System.Data.DataColumn[] {
                        this.tableadd.timers_IdColumn}, false);
            this.Relations.Add(this.relationtimers_add);
            this.relationtimers_add.Nested = true;
            // sipProxyServers is nested under sip, and add is already nested under
            // sipProxyServers, so in XML an add row of a proxy list is written two levels below
            // its sip element.
            this.relationsip_sipProxyServers = new System.Data.DataRelation("sip_sipProxyServers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesipProxyServers.sip_IdColumn}, false);
            this.relationsip_sipProxyServers.Nested = true;
            this.Relations.Add(this.relationsip_sipProxyServers);
            // The secure proxy list is nested under sip the same way, so its add rows end up
            // inside the secure list's element, apart from those of the plain list.
            this.relationsip_secureSipProxyServers = new System.Data.DataRelation("sip_secureSipProxyServers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesecureSipProxyServers.sip_IdColumn}, false);
            this.relationsip_secureSipProxyServers.Nested = true;
            this.Relations.Add(this.relationsip_secureSipProxyServers);
            this.relationsip_elementType = new System.Data.DataRelation("sip_elementType", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tableelementType.sip_IdColumn}, false);
            this.relationsip_elementType.Nested = true;
            this.Relations.Add(this.relationsip_elementType);
            // supportedContentTypes and timers are nested under sip, so their add rows are placed
            // inside them, two levels below sip.
            this.relationsip_supportedContentTypes = new System.Data.DataRelation("sip_supportedContentTypes", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedContentTypes.sip_IdColumn}, false);
            this.relationsip_supportedContentTypes.Nested = true;
            this.Relations.Add(this.relationsip_supportedContentTypes);
            this.relationsip_timers = new System.Data.DataRelation("sip_timers", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabletimers.sip_IdColumn}, false);
            this.relationsip_timers.Nested = true;
            this.Relations.Add(this.relationsip_timers);
            // The list tables from here down have no children, so each is written as a single
            // level inside its sip element.
            this.relationsip_supportedMethods = new System.Data.DataRelation("sip_supportedMethods", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedMethods.sip_IdColumn}, false);
            this.relationsip_supportedMethods.Nested = true;
            this.Relations.Add(this.relationsip_supportedMethods);
            this.relationsip_supportedScheme = new System.Data.DataRelation("sip_supportedScheme", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedScheme.sip_IdColumn}, false);
            this.relationsip_supportedScheme.Nested = true;
            this.Relations.Add(this.relationsip_supportedScheme);
            this.relationsip_supportedExtensions = new System.Data.DataRelation("sip_supportedExtensions", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedExtensions.sip_IdColumn}, false);
            this.relationsip_supportedExtensions.Nested = true;
            this.Relations.Add(this.relationsip_supportedExtensions);
            this.relationsip_supportedLanguages = new System.Data.DataRelation("sip_supportedLanguages", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedLanguages.sip_IdColumn}, false);
            this.relationsip_supportedLanguages.Nested = true;
            this.Relations.Add(this.relationsip_supportedLanguages);
            this.relationsip_supportedEncodings = new System.Data.DataRelation("sip_supportedEncodings", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablesupportedEncodings.sip_IdColumn}, false);
            this.relationsip_supportedEncodings.Nested = true;
            this.Relations.Add(this.relationsip_supportedEncodings);
            this.relationsip_requiredExtensions = new System.Data.DataRelation("sip_requiredExtensions", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablerequiredExtensions.sip_IdColumn}, false);
            this.relationsip_requiredExtensions.Nested = true;
            this.Relations.Add(this.relationsip_requiredExtensions);
            this.relationsip_messageLimits = new System.Data.DataRelation("sip_messageLimits", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tablemessageLimits.sip_IdColumn}, false);
            this.relationsip_messageLimits.Nested = true;
            this.Relations.Add(this.relationsip_messageLimits);
            // This is the last nested relation. Every relation in the set now has msrp or sip at
            // the top of its chain, matching the foreign keys one for one by name and columns.
            this.relationsip_transportLayer = new System.Data.DataRelation("sip_transportLayer", new System.Data.DataColumn[] {
                        this.tablesip.sip_IdColumn}, new System.Data.DataColumn[] {
                        this.tabletransportLayer.sip_IdColumn}, false);
            this.relationsip_transportLayer.Nested = true;
            this.Relations.Add(this.relationsip_transportLayer);
        }
    }
}
