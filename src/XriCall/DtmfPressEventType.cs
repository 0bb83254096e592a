/*
 * Marks a DTMF press starting or ending; End is 0, the default.
 */
namespace TalleNia.XriCall
{
    public enum DtmfPressEventType
    {
        End = 0,
        Start = 1
    }
}
