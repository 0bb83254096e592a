/*
 * Identifies the G.711 μ-law or A-law codec; UNKNOWN is 0, the default.
 */
namespace TalleNia.XriSip
{
    public enum CodecType
    {
        UNKNOWN = 0,
        G711_PCMU = 1,
        G711_PCMA = 2
    }
}
