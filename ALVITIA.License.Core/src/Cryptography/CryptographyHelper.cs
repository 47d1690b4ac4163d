/*
 * Signs and verifies text with RSA over SHA-256, using keys given as RSA XML strings. The
 * IProvideHash overloads first build the text by letting the object append its data to a
 * StringBuilder, so signer and verifier must append the same fields in the same order. The text is
 * encoded as UTF-8 before hashing, and signatures are passed as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ALVITIA.License.Core.Cryptography
{
    /// <summary>
    /// Подпись данных и её проверка (RSA, SHA-256, подпись в Base64)
    /// </summary>
    public static class CryptographyHelper
    {
        public static string GetSigniture(IProvideHash data, string privateKey)
        {
            return GetSigniture(GetData(data), privateKey);
        }

        public static string GetSigniture(string data, string privateKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(privateKey);
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256")));
            }
        }

        public static bool VerifySignature(IProvideHash data, string signature, string publicKey)
        {
            return VerifySignature(GetData(data), signature, publicKey);
        }

        /// <summary>
        /// Пустые подпись или ключ, как и испорченная подпись, проверку не проходят
        /// </summary>
        public static bool VerifySignature(string data, string signature, string publicKey)
        {
            if (string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(publicKey))
                return false;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicKey);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(data), CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signature));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static string GetData(IProvideHash data)
        {
            var sb = new StringBuilder();
            data.AppendData(sb);
            return sb.ToString();
        }
    }
}
