using System.Security.Cryptography;

namespace ALVITIA.License.Core.Cryptography
{
    /// <summary>
    /// Пара ключей защиты (RSA, в XML-представлении)
    /// </summary>
    public class KeyPair
    {
        /// <summary>
        /// Создаёт новую пару ключей
        /// </summary>
        public KeyPair()
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                PrivateKeyString = rsa.ToXmlString(true);
                PublicKeyString = rsa.ToXmlString(false);
            }
        }

        /// <summary>
        /// Личный ключ для подписи
        /// </summary>
        public string PrivateKeyString { get; private set; }

        /// <summary>
        /// Открытый ключ для проверки подписи
        /// </summary>
        public string PublicKeyString { get; private set; }
    }
}
