using System.Security.Cryptography;
using System.Text;

namespace Dashboard.Backend.BLL.Security.Hashing
{
    /// <summary>Passwords are stored as an HMAC-SHA512 hash keyed with a random salt.</summary>
    public static class HashingHelper
    {
        public static void CreatePasswordHash(string password, out byte[] passwordHash, out byte[] passwordSalt)
        {
            using var hmac = new HMACSHA512();
            passwordSalt = hmac.Key;
            passwordHash = hmac.ComputeHash(Encoding.UTF8.GetBytes(password));
        }

        public static bool VerifyPasswordHash(string password, byte[] passwordHash, byte[] passwordSalt)
        {
            using var hmac = new HMACSHA512(passwordSalt);
            return CryptographicOperations.FixedTimeEquals(hmac.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")), passwordHash);
        }

        /// <summary>API keys are long random strings, stored as their SHA-256 hash (hex).</summary>
        public static string HashApiKey(string apiKey) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(apiKey)));
    }
}
