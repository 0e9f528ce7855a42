/*
 * Hashes a stream with any hash algorithm type and returns the digest as uppercase hexadecimal
 * without separators, creating and disposing the algorithm on each call.
 */
namespace Misarel.Utils
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    public static class HashHelper<T> where T : HashAlgorithm, new()
    {
        /// <summary>
        /// Хеш потока в виде шестнадцатеричной строки
        /// </summary>
        public static string ComputeHashToString(Stream stream)
        {
            using (var algorithm = new T())
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
        }
    }
}
