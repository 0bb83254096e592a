namespace XriConfigurationLib
{
    /// <summary>
    /// Line and Gateway name the configured SIP resources; LineResource and GatewayResource are what the
    /// resource objects report.
    /// </summary>
    public enum XriSipResourceType
    {
        Line,
        Gateway,
        LineResource,
        GatewayResource
    }
}
