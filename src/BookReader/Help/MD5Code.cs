/*
 * Hashes a file's whole content with MD5 and returns it as upper-case hexadecimal, the string used
 * as a book's key.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace BookReader.Help
{
    public static class MD5Code
    {
        /// <summary>
        /// 文件的 MD5（十六进制）
        /// </summary>
        public static string GetMD5HashFromFile(string fileName)
        {
            using (var file = File.OpenRead(fileName))
            {
                return Convert.ToHexString(MD5.HashData(file));
            }
        }
    }
}
