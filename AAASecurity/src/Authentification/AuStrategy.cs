/*
 * Base for authentication strategies: each subclass checks a credential string against the value
 * stored for a user, stores a new value, and supplies the form used to enter it. Resetting stores
 * an empty credential and is guarded by a Demand permission check. The shared hash helper turns a
 * credential into a Base64 MD5 digest of its UTF-16 bytes. The support flag tells callers whether
 * an empty credential is allowed.
 */
using System;
using System.Text;
using System.Security.Cryptography;

using AAASecurity.Authorization;
using AAASecurity.Authorization.Aspects;
using AAASecurity.Configuration.UI;

namespace AAASecurity.Authentification
{
    public abstract class AuStrategy
    {
        public abstract bool Login(ref User user, string auInfo);

        [EmbeddedPermission("Администратор", AuthorizationManager.Permission.Grant)]
        [Demand, SecurityObject("Сброс пароля", "Безопасность")]
        public virtual void ResetAuInfo(User user)
        {
            ModifyAuInfo(user, string.Empty);
        }

        public abstract void ModifyAuInfo(User user, string auInfo);

        public abstract UserForm GetUserForm(string appName);

        /// <summary>
        /// Running MD5 on a string and returning base64-representation hash
        /// </summary>
        /// <param name="auInfo">string for md5 hashing</param>
        /// <returns>base64-representation hash</returns>
        protected virtual string GetAuHash(string auInfo)
        {
            // Null and empty both yield an empty string, so a reset credential is stored and
            // compared as empty rather than as a digest.
            if (string.IsNullOrEmpty(auInfo))
                return string.Empty;

            return Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(
                Encoding.Unicode.GetBytes(auInfo)));
        }

        #region Properties

        public virtual bool SupportsEmptyAuInfo
        {
            get { return true; }
        }
        #endregion
    }
}
