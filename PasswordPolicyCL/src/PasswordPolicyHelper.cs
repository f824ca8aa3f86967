using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PasswordPolicyCL
{
    public static class PasswordPolicyHelper
    {
        /// <summary>
        /// Lowercase hex MD5 of the ASCII bytes: the form that every password store holds.
        /// </summary>
        public static string MD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(text));
                StringBuilder hex = new StringBuilder();
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// At least 8 characters, with an upper-case letter, a lower-case letter, a digit and a
        /// character that is none of these.
        /// </summary>
        public static bool CheckPasswordPolicy(string password)
        {
            return password != null && password.Length >= 8
                && password.Any(char.IsUpper) && password.Any(char.IsLower) && password.Any(char.IsDigit)
                && password.Any(c => !char.IsUpper(c) && !char.IsLower(c) && !char.IsDigit(c));
        }

        /// <summary>
        /// A random password of the given length from a cryptographic generator. From 8 characters
        /// on, it is drawn again until it follows the policy.
        /// </summary>
        public static string GeneratePassword(int length)
        {
            const string characters = "1234567890!@#$%&?abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            StringBuilder password = new StringBuilder();
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                do
                {
                    password.Clear();
                    for (int index = 0; index < length; index++)
                    {
                        random.GetBytes(buffer);
                        password.Append(characters[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)characters.Length)]);
                    }
                } while (length >= 8 && !CheckPasswordPolicy(password.ToString()));
            }
            return password.ToString();
        }
    }
}
