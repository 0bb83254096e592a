/*
 * GroupCall is 0, so an unassigned call type reads as GroupCall.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum XrcCallType
    {
        GroupCall = 0,
        PrivateCall = 1
    }
}
