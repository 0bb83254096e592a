/*
 * Two registration operations; REGISTER is 0, so an unassigned value reads as REGISTER.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum RegOperation
    {
        REGISTER = 0,
        DEREGISTER = 1
    }
}
