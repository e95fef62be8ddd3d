/*
 * Hashes passwords with PBKDF2-SHA256 at 100,000 iterations into 32 bytes, under a random 16-byte
 * salt. The hash and the salt are both kept as Base64. Verify recomputes the hash with the stored
 * salt and compares the bytes in constant time.
 */
using System;
using System.Security.Cryptography;

namespace CyveVia.Extensions
{
    public static class PasswordHashProvider
    {
        public static (string HashedPassword, string Salt) CreateHash(string password)
        {
            var salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            return (Hash(password, salt), salt);
        }

        public static bool Verify(string password, string hashedPassword, string salt)
        {
            return CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(Hash(password, salt)), Convert.FromBase64String(hashedPassword));
        }

        private static string Hash(string password, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 100000, HashAlgorithmName.SHA256, 32));
        }
    }
}
