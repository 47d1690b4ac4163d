using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ALVITIA.Common
{
    /// <summary>
    /// Вспомогательные функции для работы с файлами.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Вычисление контрольной суммы MD5 для файла
        /// </summary>
        /// <param name="fileName">Расположение файла</param>
        /// <returns>Контрольная сумма</returns>
        public static Byte[] ComputeMd5(string fileName)
        {
            // Checked first so a missing file reports its name through FileNotFoundException.
            if (!File.Exists(fileName))
                throw new FileNotFoundException(fileName);

            // The whole file is read into memory before hashing, so memory use grows with file
            // size.
            Byte[] file = File.ReadAllBytes(fileName);
            var provider = new MD5CryptoServiceProvider();
            return provider.ComputeHash(file);
        }

        /// <summary>
        /// Сравнение контрольной суммы файла
        /// </summary>
        /// <param name="filename">Имя файла</param>
        /// <param name="md5">Контрольная сумма</param>
        /// <returns>true, если контрольная сумма согласно с рассчитанной</returns>
        public static bool CompareMd5(string filename, Byte[] md5)
        {
            Byte[] md5_ = ComputeMd5(filename);
            // Byte-by-byte comparison; a null md5 makes SequenceEqual throw.
            return md5_.SequenceEqual(md5);
        }

        /// <summary>
        /// Представляет набор байт в виде строки с языком C#
        /// </summary>
        /// <param name="bytes">Набор байт</param>
        /// <returns>Строка C#</returns>
        public static string ToCode(this byte[] bytes) {
            var sb = new StringBuilder();
            sb.Append("new byte[] { ");

            foreach (byte b in bytes)
                sb.AppendFormat("0x{0:X}, ", b);

            // Drops the trailing ", " after the last byte. For an empty array this instead removes
            // "{ " and gives "new byte[] }".
            sb.Remove(sb.Length - 2, 2);
            sb.Append(" }");

            return sb.ToString();
        }
    }
}
