/*
 * Holds the signed-in user's name and role as process-wide static state. It also provides alias
 * properties, an admin check and a SHA-256 hex helper, and Clear resets both values to null.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RABProApp
{
    public static class UserSession
    {
        public static string? Username { get; set; }
        public static string? Role { get; set; }

        public static string? CurrentUsername { get => Username; set => Username = value; }
        public static string? CurrentRole { get => Role; set => Role = value; }
        /// <summary>
        /// Matches the role "Admin" without regard to case. A null or empty role is never admin.
        /// </summary>
        public static bool IsAdmin =>
            !string.IsNullOrEmpty(Role) &&
            Role.Equals("Admin", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns 64 lowercase hex characters. Null or empty input returns an empty string instead
        /// of a hash.
        /// </summary>
        public static string Hash(string rawData)
        {
            if (string.IsNullOrEmpty(rawData)) return string.Empty;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(rawData));
                var sb = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                    sb.Append(bytes[i].ToString("x2"));
                return sb.ToString();
            }
        }

        public static void Clear()
        {
            Username = null;
            Role = null;
        }
    }
}
