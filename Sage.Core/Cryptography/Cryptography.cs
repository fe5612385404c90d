using System.Security.Cryptography;
using System.Text;

namespace Sage.Core.Cryptography
{
    public enum Algorithm
    {
        SHA256
    }

    public static class Cryptography
    {
        /// <summary>
        /// Hashes the text, encoded with the named encoding ("utf8" or any .NET encoding name).
        /// </summary>
        public static byte[] Hash(string text, string encoding, Algorithm alg)
        {
            using (var algorithm = HashAlgorithm.Create(alg.ToString()))
            {
                return algorithm.ComputeHash((encoding == "utf8" ? Encoding.UTF8 : Encoding.GetEncoding(encoding)).GetBytes(text));
            }
        }
    }
}
