/*
 * Produces salted PBKDF2 hashes with SHA-256 and checks inputs against them. GetHashForInput draws
 * a random 128-byte salt, derives a 20-byte key with 10,000 iterations, and returns the salt
 * followed by the key, 148 bytes in all. Verification decodes the Base64 value and takes all but
 * its last 20 bytes as the salt. It then re-derives the key and compares it with those trailing 20
 * bytes.
 */
using System;
using System.Security.Cryptography;

namespace Lightning.MAUI.Core.Shared.Cryptography
{
    public sealed class DataHasher : IDataHasher
    {
        private const int DEFAULT_SALT_SIZE = 128; // 128 byte salt.
        private const int HASH_ITERATIONS = 10_000; // Number of hesh iterations.
        private const int HASH_SIZE = 20; // 160 bit hash.

        public byte[] GetHashForInput(string input)
        {
            byte[] salt = new byte[DEFAULT_SALT_SIZE];
            var crypto = new RNGCryptoServiceProvider();
            crypto.GetBytes(salt);
            return GetHashForInput(input, salt);
        }
        /// <summary>
        /// Returns false for null or blank arguments. A value that is not valid Base64 makes
        /// Convert throw a FormatException.
        /// </summary>
        public bool IsInputMatchForHashedValue(string input, string base64HashedValue)
        {
            if (string.IsNullOrWhiteSpace(input) || string.IsNullOrWhiteSpace(base64HashedValue))
                return false;

            byte[] hashWithSalt = Convert.FromBase64String(base64HashedValue);
            byte[] salt = GetSaltFromHash(hashWithSalt);
            byte[] resultHash = GetHashForInputAndSalt(input, salt);

            // The stored key starts right after the salt, at offset salt.Length. The loop returns
            // at the first differing byte.
            for (int i = 0; i < DataHasher.HASH_SIZE; ++i)
            {
                if (hashWithSalt[i + salt.Length] != resultHash[i])
                    return false;
            }
            return true;
        }

        internal static byte[] GetHashForInput(string input, byte[] salt)
        {
            if (salt == null)
                throw new ArgumentNullException("salt");

            byte[] result = GetHashForInputAndSalt(input, salt);

            // For example, a 128-byte salt gives a 148-byte result: bytes 0 to 127 hold the salt,
            // and bytes 128 to 147 hold the key.
            byte[] resultWithSalt = new byte[salt.Length + DataHasher.HASH_SIZE];
            Array.Copy(salt, 0, resultWithSalt, 0, salt.Length);
            Array.Copy(result, 0, resultWithSalt, salt.Length, DataHasher.HASH_SIZE);
            return resultWithSalt;
        }

        private static byte[] GetHashForInputAndSalt(string input, byte[] salt)
        {
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(input, salt, DataHasher.HASH_ITERATIONS, HashAlgorithmName.SHA256);
            byte[] result = pbkdf2.GetBytes(DataHasher.HASH_SIZE);
            return result;
        }

        private static byte[] GetSaltFromHash(byte[] hashWithSalt)
        {
            // The salt length is inferred from the fixed hash size, so salts of any length
            // round-trip. A decoded value shorter than 20 bytes gives a negative length, and the
            // allocation throws.
            byte[] salt = new byte[hashWithSalt.Length - DataHasher.HASH_SIZE];
            Array.Copy(hashWithSalt, 0, salt, 0, salt.Length);
            return salt;
        }
    }
}
