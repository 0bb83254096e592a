namespace TalleNia.Xrc.Networking.Messages
{
    /// <summary>
    /// Opcode values are sent on the wire, so existing numbers must not be renumbered; gaps in the
    /// sequence are intentional and unused values must not be reused casually.
    /// </summary>
    public enum XrcNetOpcode
    {
        NnmGetUser = 1,
        NnmUserReturn = 2,
        NnmRemoveUser = 5,
        NnmNewUser = 7,
        NnmSaveLocalConfig = 9,
        NnmGetLocalConfig = 16,
        NnmLocalConfigReturn = 17,
        NnmNewSite = 18,
        /// <summary>
        /// Sent by the XRC Client to the XRC Controller, instructs the XRC Controller to delete
        /// a site (repeater)
        /// </summary>
        NnmRemoveSite = 20,
        NnmGetSite = 21,
        NnmGetGroup = 22,
        NnmNewGroup = 23,
        NnmRemoveGroup = 25,
        NnmGroupReturn = 32,
        NnmSiteReturn = 33,
        NnmGetUserList = 34,
        NnmGetUserListReturn = 35,
        NnmGetGroupList = 36,
        NnmGetGroupListReturn = 37,
        /// <summary>
        /// Sent by Control Point to the XRC Controller instructing the XRC
        /// to send a packet, NnmSiteBootsent by the XRC Controller to the site (Repeater) which will cause the site to boot
        /// </summary>
        NnmSiteConnect = 38,
        /// <summary>
        /// Note that the summary above describes NnmSiteConnect, which leads the controller to send
        /// NnmSiteBoot to the site.
        /// </summary>
        NnmNewOtaFile = 39,
        /// <summary>
        /// Sent by the XRC to the repeater to determine if the repeater is
        /// active
        /// </summary>
        NnmPing = 40,
        /// <summary>
        /// Sent by the Site (Repeater) to the XRC Controller 
        /// </summary>
        NnmPong = 41,
        NnmSuReg = 42,
        NtiNetBcastAck = 43,
        NnmNetCallRequest = 44,
        /// <summary>
        /// Sent by the XRC Controller to a Repeater, causes the given Repeater to reboot and to
        /// send messages to the XRC Server indicating whether it could reconnect all links
        /// 
        /// </summary>
        NnmSiteBoot = 45,
        /// <summary>
        /// Sent by the radio to the XRC Controller 
        /// </summary>
        NnmSuDereg = 46,
        /// <summary>
        /// Values are not strictly ascending; NnmFileXferReq (137) is listed after NnmDeleteUser
        /// (139), so search by value rather than position.
        /// </summary>
        NnmSaveNetwork = 48,
        NnmNetworkReq = 50,
        NnmReboot = 51,
        NnmFirmwareFileUpload = 52,
        NnmFirmwareUpgrade = 53,
        NnmFirmwareFileListReq = 54,
        NnmFirmwareFileListResp = 55,
        NnmFirmwareRemove = 56,
        NnmIgnoreRepeater = 57,
        NnmSiteStatusReq = 58,
        NnmSiteStatus = 59,
        NnmSiteConnectResponse = 60,
        NnmNewSessionRtd = 61,
        NnmNetCallDisconnect = 63,
        NnmTmsMsgAvail = 65,
        NnmNtiInfoReq = 66,
        NnmNtiInfoResp = 67,
        NnmEndSessionRtd = 69,
        NnmKeyupRtd = 70,
        NnmTmsMsgSuMailboxCount = 71,
        NnmResourceAddedRtd = 72,
        NnmResourceRemovedRtd = 73,
        NnmSessionStateChange = 74,
        NnmSetUserStatus = 81,
        NnmCopyFilePacket = 82,
        NnmCopySuReg = 83,
        NnmWatchRtd = 84,
        NnmUnwatchRtd = 85,
        NnmInterferenceRtd = 86,
        NnmTimeSet = 87,
        NnmGetTimeReq = 88,
        NnmGetTimeResp = 89,
        NnmAtrGet = 96,
        NnmAtrClear = 97,
        NnmAtrResp = 98,
        NnmBsiRtd = 102,
        NnmChallengeRequest = 112,
        NnmChallengeAnswer = 113,
        NnmChallengeResponse = 114,
        NnmTokenRequest = 115,
        NnmTokenResponse = 116,
        NnmNetworkManagerGet = 117,
        NnmNetworkManagerReturn = 118,
        NnmAccessRequest = 119,
        NnmAccessResponse = 120,
        NnmGetSnmpTrapDestReq = 121,
        NnmSignedUserRoleReq = 122,
        NnmSignedUserRoleResp = 123,
        NnmFeaturesReq = 124,
        NnmFeaturesResp = 125,
        NnmUpdateSessionId = 126,
        NnmGetSnmpTrapDestResp = 128,
        NnmSnmpTrapDestSet = 129,
        NnmUserRolesReq = 130,
        NnmUserRolesResp = 131,
        NnmUserRolesSave = 132,
        NnmFileXferHdr = 133,
        NnmFileBlockReq = 134,
        NnmFileBlockResp = 135,
        NnmFileXferComplete = 136,
        NnmDeleteUser = 139,
        NnmDeleteGroup = 141,
        /// <summary>
        /// Declared out of numeric order; its value 137 sits between NnmFileXferComplete (136) and
        /// NnmDeleteUser (139).
        /// </summary>
        NnmFileXferReq = 137,
        NnmEventLogGet = 144,
        NnmEventLogClear = 145,
        NnmEventLogInfo = 146,
        NnmNtiChallenge = 147,
        NnmQueueOtaFile = 148,
        NnmNtiChallengeResponse = 149,
        NnmEmergency = 150,
        NnmAuthTokenRequest = 151,
        NnmAuthTokenGrant = 152,
        NnmChallengeConnect = 153,
        NnmRptrAlrmRtd = 154,
        NnmAlertsAlarmsRequest = 155,
        NnmAlertsAlarmsResponse = 156,
        NnmAlertClearRequest = 157,
        NnmSmtpSettingsRequest = 158,
        NnmSmtpSettingsResponse = 159,
        NnmSmtpSettingsStore = 160,
        NnmAlertNotificationsRequest = 161,
        NnmAlertNotificationsResponse = 162,
        NnmAlertNotificationsStore = 163,
        NnmAlertNotificationTestRequest = 164,
        NnmAlertNotificationTestResponse = 165,
        NnmNewOtaCodeplugFile = 166,
        NnmQueueOtaCodeplugFile = 167,
        NnmFindUserRequest = 168,
        NnmFindUserResponse = 169,
        NnmSwitchControllerRequest = 170,
        NnmFailoverConfigReq = 171,
        NnmFailoverConfigResp = 172,
        NnmFailoverConfigSet = 173,
        NnmProperties = 175,
        NnmResetConfiguration = 176,
        NnmQueryUsersWithSiteAllCallEnabled = 178,
        NnmLrrpDocForward = 180,
        NnmTmsForwardServAvail = 181,
        /// <summary>
        /// 256 is the first opcode above one byte, so opcodes cannot be stored in a single byte.
        /// </summary>
        NnmMassReg = 256,
        /// <summary>
        /// Ack and Nak take the top two 16-bit values, 0xFFFE and 0xFFFF, which keeps them clear of
        /// the ordinary opcode range.
        /// </summary>
        NnmAck = 65534,
        NnmNak = 65535
    }
}
