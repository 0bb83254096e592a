using System;

namespace NnmMessaging
{
    /// <summary>
    /// The 16-byte id a streaming server gives each of its sessions.
    /// </summary>
    public static class Tuuid
    {
        /// <summary>
        /// The bytes in order as hex, grouped 4-2-2-2-6 like a UUID.
        /// </summary>
        public static string ToUuidString(byte[] id)
        {
            return Convert.ToHexString(id).ToLowerInvariant().Insert(20, "-").Insert(16, "-").Insert(12, "-").Insert(8, "-");
        }
    }
}
