/*
 * Encrypts string members when BLToolkit reads them from an object and decrypts them when it
 * writes them back. GetValue reads the member and returns the marker prefix followed by Base64 DES
 * ciphertext, unless the value already starts with that prefix. SetValue strips the prefix and
 * decrypts before it assigns the value. EncryptData and DecryptData build a DES provider from the
 * shared static key and IV, so both directions always match. The private Encrypt and Decrypt
 * methods run the text through a CryptoStream over a memory buffer. The static Enable flag
 * switches both directions off at once, and values then pass through unchanged.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BLToolkit.Mapping;
using System;
using NLog;

namespace Belvinix.Common.Misc
{
    public class EncryptedStringMapper : MemberMapper
    {
        private static readonly byte[] _key =
            { 1, 2, 3, 4, 5, 6, 7, 8 };

        private static readonly byte[] _IV =
            { 64, 97, 21, 100, 64, 97, 21, 100 };

        private static byte[] Encrypt(string plainText, SymmetricAlgorithm key)
        {

            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, key.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(encStream);
            // WriteLine adds a line break before encryption, and Decrypt reads it back with
            // ReadLine, which drops it. The round trip therefore returns the original text only
            // while that text holds no line break of its own.
            sw.WriteLine(plainText);
            // Closing the writer and then the CryptoStream flushes the final padded block into ms.
            // ToArray must come after both, or the last block would be missing.
            sw.Close();
            encStream.Close();
            byte[] buffer = ms.ToArray();
            ms.Close();
            return buffer;
        }

        private static string Decrypt(byte[] cypherText, SymmetricAlgorithm key)
        {

            MemoryStream ms = new MemoryStream(cypherText);
            CryptoStream encStream = new CryptoStream(ms, key.CreateDecryptor(), CryptoStreamMode.Read);

            StreamReader sr = new StreamReader(encStream);
            string val = sr.ReadLine();
            sr.Close();
            encStream.Close();
            ms.Close();
            return val;
        }

        public static string EncryptData(string toEncrypt)
        {
            var des = new DESCryptoServiceProvider();
            des.Key = _key;
            des.IV = _IV;
            return Convert.ToBase64String(Encrypt(toEncrypt, des));
        }

        public static string DecryptData(string toDecrypt)
        {
            var des = new DESCryptoServiceProvider();
            des.Key = _key;
            des.IV = _IV;
            return Decrypt(Convert.FromBase64String(toDecrypt), des);
        }

        private static readonly string _prefix = "B64Encrypted::";

        public static bool Enable = true;

        public override object GetValue(object o)
        {
            // Any member value is turned into a string with ToString, so non-string members also
            // come out as strings.
            var propVal = base.GetValue(o)?.ToString();
            if (!Enable || propVal == null)
            {
                return propVal;
            }

            // The prefix check stops a value from being encrypted twice. For example, "abc"
            // becomes the prefix plus Base64 text, while a value that already starts with the
            // prefix is returned as is.
            if (!propVal.StartsWith(_prefix))
            {
                return _prefix + EncryptData(propVal);
            }
            return propVal;
        }

        public override void SetValue(object o, object value)
        {
            var val = value?.ToString();
            if (Enable && val != null)
            {
                // Only values that carry the prefix are decrypted. A value without it is assigned
                // unchanged, as plain text.
                if (val.StartsWith(_prefix))
                {
                    val = DecryptData(val.Substring(_prefix.Length));
                }
            }

            base.SetValue(o, val);
        }
    }
}
