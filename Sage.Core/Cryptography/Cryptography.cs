using System.Security.Cryptography;
using System.Text;

namespace Sage.Core.Cryptography
{
    public enum Algorithm
    {
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    public static class Cryptography
    {
        /// <summary>
        /// Hashes the text, encoded with the named encoding ("utf8", "unicode", "ascii" or any .NET encoding name).
        /// </summary>
        public static byte[] Hash(string text, string encoding, Algorithm alg)
        {
            using (var algorithm = HashAlgorithm.Create(alg.ToString()))
            {
                return algorithm.ComputeHash(GetEncoding(encoding).GetBytes(text));
            }
        }

        private static Encoding GetEncoding(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "utf8":
                case "utf-8":
                    return new UTF8Encoding(false);
                case "unicode":
                case "utf16":
                    return Encoding.Unicode;
                case "ascii":
                    return Encoding.ASCII;
                default:
                    return Encoding.GetEncoding(name);
            }
        }
    }
}
