using System.Security.Cryptography;
using System.Text;

namespace WBT.Security
{
    /// <summary>
    /// Hashing of secrets such as passwords.
    /// </summary>
    public static class Cryptor
    {
        /// <summary>
        /// The SHA-256 hash of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string OneWayEncription(string text)
        {
            using (var sha = SHA256.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    builder.Append(b.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
