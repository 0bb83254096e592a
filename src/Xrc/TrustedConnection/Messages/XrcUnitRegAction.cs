/*
 * Register is 0, so an unassigned action reads as Register.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum XrcUnitRegAction
    {
        Register = 0,
        Deregister = 1
    }
}
