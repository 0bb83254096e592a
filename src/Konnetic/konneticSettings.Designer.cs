namespace TalleNia.Konnetic {
    
    
    public partial class konneticSettings : global::System.Data.DataSet {
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        protected override global::System.Xml.Schema.XmlSchema GetSchemaSerializable() {
            global::System.IO.MemoryStream stream = new global::System.IO.MemoryStream();
            this.WriteXmlSchema(new global::System.Xml.XmlTextWriter(stream, null));
            stream.Position = 0;
            return global::System.Xml.Schema.XmlSchema.Read(new global::System.Xml.XmlTextReader(stream), null);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        internal void InitVars() {
            this.InitVars(true);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
        internal void InitVars(bool initTable) {
            this.tablemsrp = ((msrpDataTable)(base.Tables["msrp"]));
            if ((initTable == true)) {
                if ((this.tablemsrp != null)) {
                    this.tablemsrp.InitVars();
                }
            }
            this.tablelicense = ((licenseDataTable)(base.Tables["license"]));
            if ((initTable == true)) {
                if ((this.tablelicense != null)) {
                    this.tablelicense.InitVars();
                }
            }
            this.tablemaximumChunkSize = ((maximumChunkSizeDataTable)(base.Tables["maximumChunkSize"]));
            if ((initTable == true)) {
                if ((this.tablemaximumChunkSize != null)) {
                    this.tablemaximumChunkSize.InitVars();
                }
            }
            this.tablesuccessReportFrequency = ((successReportFrequencyDataTable)(base.Tables["successReportFrequency"]));
            if ((initTable == true)) {
                if ((this.tablesuccessReportFrequency != null)) {
                    this.tablesuccessReportFrequency.InitVars();
                }
            }
            this.tablesip = ((sipDataTable)(base.Tables["sip"]));
            if ((initTable == true)) {
                if ((this.tablesip != null)) {
                    this.tablesip.InitVars();
                }
            }
            this.tabledefaultUserSipAddress = ((defaultUserSipAddressDataTable)(base.Tables["defaultUserSipAddress"]));
            if ((initTable == true)) {
                if ((this.tabledefaultUserSipAddress != null)) {
                    this.tabledefaultUserSipAddress.InitVars();
                }
            }
            this.tabledefaultTransportProtocol = ((defaultTransportProtocolDataTable)(base.Tables["defaultTransportProtocol"]));
            if ((initTable == true)) {
                if ((this.tabledefaultTransportProtocol != null)) {
                    this.tabledefaultTransportProtocol.InitVars();
                }
            }
            this.tabledefaultMaxForwards = ((defaultMaxForwardsDataTable)(base.Tables["defaultMaxForwards"]));
            if ((initTable == true)) {
                if ((this.tabledefaultMaxForwards != null)) {
                    this.tabledefaultMaxForwards.InitVars();
                }
            }
            this.tableuserAgent = ((userAgentDataTable)(base.Tables["userAgent"]));
            if ((initTable == true)) {
                if ((this.tableuserAgent != null)) {
                    this.tableuserAgent.InitVars();
                }
            }
            this.tablecallIdHostText = ((callIdHostTextDataTable)(base.Tables["callIdHostText"]));
            if ((initTable == true)) {
                if ((this.tablecallIdHostText != null)) {
                    this.tablecallIdHostText.InitVars();
                }
            }
            this.tableuserContacts = ((userContactsDataTable)(base.Tables["userContacts"]));
            if ((initTable == true)) {
                if ((this.tableuserContacts != null)) {
                    this.tableuserContacts.InitVars();
                }
            }
            this.tableadd = ((addDataTable)(base.Tables["add"]));
            if ((initTable == true)) {
                if ((this.tableadd != null)) {
                    this.tableadd.InitVars();
                }
            }
            this.tablesipProxyServers = ((sipProxyServersDataTable)(base.Tables["sipProxyServers"]));
            if ((initTable == true)) {
                if ((this.tablesipProxyServers != null)) {
                    this.tablesipProxyServers.InitVars();
                }
            }
            this.tablesecureSipProxyServers = ((secureSipProxyServersDataTable)(base.Tables["secureSipProxyServers"]));
            if ((initTable == true)) {
                if ((this.tablesecureSipProxyServers != null)) {
                    this.tablesecureSipProxyServers.InitVars();
                }
            }
            this.tableelementType = ((elementTypeDataTable)(base.Tables["elementType"]));
            if ((initTable == true)) {
                if ((this.tableelementType != null)) {
                    this.tableelementType.InitVars();
                }
            }
            this.tablesupportedContentTypes = ((supportedContentTypesDataTable)(base.Tables["supportedContentTypes"]));
            if ((initTable == true)) {
                if ((this.tablesupportedContentTypes != null)) {
                    this.tablesupportedContentTypes.InitVars();
                }
            }
            this.tabletimers = ((timersDataTable)(base.Tables["timers"]));
            if ((initTable == true)) {
                if ((this.tabletimers != null)) {
                    this.tabletimers.InitVars();
                }
            }
            this.tablesupportedMethods = ((supportedMethodsDataTable)(base.Tables["supportedMethods"]));
            if ((initTable == true)) {
                if ((this.tablesupportedMethods != null)) {
                    this.tablesupportedMethods.InitVars();
                }
            }
            this.tablesupportedScheme = ((supportedSchemeDataTable)(base.Tables["supportedScheme"]));
            if ((initTable == true)) {
                if ((this.tablesupportedScheme != null)) {
                    this.tablesupportedScheme.InitVars();
                }
            }
            this.tablesupportedExtensions = ((supportedExtensionsDataTable)(base.Tables["supportedExtensions"]));
            if ((initTable == true)) {
                if ((this.tablesupportedExtensions != null)) {
                    this.tablesupportedExtensions.InitVars();
                }
            }
            this.tablesupportedLanguages = ((supportedLanguagesDataTable)(base.Tables["supportedLanguages"]));
            if ((initTable == true)) {
                if ((this.tablesupportedLanguages != null)) {
                    this.tablesupportedLanguages.InitVars();
                }
            }
            this.tablesupportedEncodings = ((supportedEncodingsDataTable)(base.Tables["supportedEncodings"]));
            if ((initTable == true)) {
                if ((this.tablesupportedEncodings != null)) {
                    this.tablesupportedEncodings.InitVars();
                }
            }
            this.tablerequiredExtensions = ((requiredExtensionsDataTable)(base.Tables["requiredExtensions"]));
            if ((initTable == true)) {
                if ((this.tablerequiredExtensions != null)) {
                    this.tablerequiredExtensions.InitVars();
                }
            }
            this.tablemessageLimits = ((messageLimitsDataTable)(base.Tables["messageLimits"]));
            if ((initTable == true)) {
                if ((this.tablemessageLimits != null)) {
                    this.tablemessageLimits.InitVars();
                }
            }
            this.tabletransportLayer = ((transportLayerDataTable)(base.Tables["transportLayer"]));
            if ((initTable == true)) {
                if ((this.tabletransportLayer != null)) {
                    this.tabletransportLayer.InitVars();
                }
            }
            this.relationmsrp_license = this.Relations["msrp_license"];
            this.relationsip_license = this.Relations["sip_license"];
            this.relationmsrp_maximumChunkSize = this.Relations["msrp_maximumChunkSize"];
            this.relationmsrp_successReportFrequency = this.Relations["msrp_successReportFrequency"];
            this.relationsip_defaultUserSipAddress = this.Relations["sip_defaultUserSipAddress"];
            this.relationsip_defaultTransportProtocol = this.Relations["sip_defaultTransportProtocol"];
            this.relationsip_defaultMaxForwards = this.Relations["sip_defaultMaxForwards"];
            this.relationsip_userAgent = this.Relations["sip_userAgent"];
            this.relationsip_callIdHostText = this.Relations["sip_callIdHostText"];
            this.relationsip_userContacts = this.Relations["sip_userContacts"];
            this.relationuserContacts_add = this.Relations["userContacts_add"];
            this.relationsipProxyServers_add = this.Relations["sipProxyServers_add"];
            this.relationsecureSipProxyServers_add = this.Relations["secureSipProxyServers_add"];
            this.relationsupportedContentTypes_add = this.Relations["supportedContentTypes_add"];
            this.relationtimers_add = this.Relations["timers_add"];
            this.relationsip_sipProxyServers = this.Relations["sip_sipProxyServers"];
            this.relationsip_secureSipProxyServers = this.Relations["sip_secureSipProxyServers"];
            this.relationsip_elementType = this.Relations["sip_elementType"];
            this.relationsip_supportedContentTypes = this.Relations["sip_supportedContentTypes"];
            this.relationsip_timers = this.Relations["sip_timers"];
            this.relationsip_supportedMethods = this.Relations["sip_supportedMethods"];
            this.relationsip_supportedScheme = this.Relations["sip_supportedScheme"];
            this.relationsip_supportedExtensions = this.Relations["sip_supportedExtensions"];
            this.relationsip_supportedLanguages = this.Relations["sip_supportedLanguages"];
            this.relationsip_supportedEncodings = this.Relations["sip_supportedEncodings"];
            this.relationsip_requiredExtensions = this.Relations["sip_requiredExtensions"];
            this.relationsip_messageLimits = this.Relations["sip_messageLimits"];
            this.relationsip_transportLayer = this.Relations["sip_transportLayer"];
        }
    }
}
