/*
 * Lists nine call states with explicit values 0 through 8; UNSET is 0, the default for an
 * unassigned field.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum CallStates
    {
        UNSET = 0,
        INITIALIZED = 1,
        PENDING = 2,
        WAITING_FOR_RESOURCE = 3,
        INCALL = 4,
        INCALLDONEWITHRESOURCE = 5,
        DENIED = 6,
        SHUTDOWN = 7,
        PLACE_IN_Q = 8
    }
}
