/*
 * Keyup is 0, the default value, and Unkey is 1.
 */
namespace TalleNia.Xrc.TrustedConnection.Messages
{
    public enum KeyType
    {
        Keyup = 0, // Keyup
        Unkey = 1  // Unkey
    }
}
