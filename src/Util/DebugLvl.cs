namespace TalleNia.Util
{
    /// <summary>
    /// The debug levels, each switched on or off on its own in XriDebug.
    /// </summary>
    public enum DebugLvl
    {
        XRI_ERR,
        XRI_GEN,
        XRI_CON,
        XRI_CLP,
        XRC_CON,
        XRC_MSG,
        XRC_RAW,
        NPS_MSG,
        SIP_SVR,
        SIP_SVR_RAW,
        SIP_SES,
        XRI_SIP_RESOURCE
    }
}
