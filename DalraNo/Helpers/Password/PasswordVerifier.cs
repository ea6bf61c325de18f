using System;
using System.Security.Cryptography;
using System.Text;
using DalraNo.Configuration;

namespace DalraNo.Helpers.Password
{
    internal static class PasswordVerifier
    {
        /// <summary>
        /// True when the password's SHA-256 matches the hash the deployer set; with no hash set,
        /// every password is refused.
        /// </summary>
        public static bool VerifyPassword(string password)
        {
            var expected = ConfigurationProperties.Default.PasswordHash;
            var actual = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
            return !string.IsNullOrEmpty(expected) && string.Equals(expected.Trim(), actual, StringComparison.OrdinalIgnoreCase);
        }
    }
}
