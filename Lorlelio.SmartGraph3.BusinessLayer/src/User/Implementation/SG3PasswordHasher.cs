using System;
using System.Globalization;
using System.Security.Cryptography;
using Lorlelio.SmartGraph3.BusinessLayer.User.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.User.Implementation
{
    /// <summary>
    /// Salted password hashes with PBKDF2 (HMAC-SHA256) from the framework. A hash is stored as
    /// "1$iterations$salt$key" (salt and key in Base64), so a plain password is never stored and the
    /// iteration count can grow without breaking stored hashes.
    /// </summary>
    public class SG3PasswordHasher : ISG3PasswordHasher
    {
        private const string FORMAT_VERSION = "1";
        private const int ITERATIONS = 10000;
        private const int SALT_LENGTH = 16;
        private const int KEY_LENGTH = 32;

        public string HashPassword(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");
            byte[] salt = new byte[SALT_LENGTH];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            byte[] key = DeriveKey(password, salt, ITERATIONS, KEY_LENGTH);
            return string.Join("$", FORMAT_VERSION, ITERATIONS.ToString(CultureInfo.InvariantCulture),
                Convert.ToBase64String(salt), Convert.ToBase64String(key));
        }

        /// <summary>
        /// A stored hash that cannot be read counts as a wrong password.
        /// </summary>
        public SG3UserErrorEnum VerifyHashedPassword(string hashed_password, string provided_password)
        {
            if (string.IsNullOrEmpty(hashed_password) || provided_password == null)
                return SG3UserErrorEnum.PasswordInvalid;
            string[] parts = hashed_password.Split('$');
            int iterations;
            if (parts.Length != 4 || parts[0] != FORMAT_VERSION ||
                !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out iterations) || iterations <= 0)
                return SG3UserErrorEnum.PasswordInvalid;
            byte[] salt;
            byte[] expected;
            try
            {
                salt = Convert.FromBase64String(parts[2]);
                expected = Convert.FromBase64String(parts[3]);
            }
            catch (FormatException)
            {
                return SG3UserErrorEnum.PasswordInvalid;
            }
            if (expected.Length == 0 || salt.Length < 8)
                return SG3UserErrorEnum.PasswordInvalid;
            byte[] actual = DeriveKey(provided_password, salt, iterations, expected.Length);
            // Every byte is compared, so the time taken does not tell how much of the key matched.
            int difference = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                difference |= expected[i] ^ actual[i];
            }
            return difference == 0 ? SG3UserErrorEnum.NoError : SG3UserErrorEnum.PasswordInvalid;
        }

        private static byte[] DeriveKey(string password, byte[] salt, int iterations, int length)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(length);
            }
        }
    }
}
