/*
 * Call request results with explicit values 0x00 to 0x05; Error is 0, the default value.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum TcCallRequestResultCode
    {
        Error = 0x00,
        Invalid = 0x01,
        NoSuchGroup = 0x02,
        Pending = 0x03,
        Incall = 0x04,
        NoPermission = 0x05
    }
}
