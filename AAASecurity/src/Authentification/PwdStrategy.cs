/*
 * Authenticates by password: it stores a Base64 MD5 digest in the PwdHash column of the SecSubject
 * table and compares a digest of the entered text with it. The caller must identify the user
 * first. Blocked users are refused, and each such attempt is written to the audit journal. A reset
 * stores the empty digest of an empty string, so a reset user logs in with an empty password.
 */
using System;
using System.Linq;
using System.Windows;

using System.Windows.Forms;

using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using BLToolkit.Data;

using AAASecurity.Authorization;
using AAASecurity.Audit;
using AAASecurity.Configuration.UI;

namespace AAASecurity.Authentification
{
    public abstract partial class PwdStrategy : AuStrategy
    {
        public static PwdStrategy CreateInstance()
        {
            return TypeAccessor.CreateInstance<PwdStrategy>();
        }

        #region Nested objects

        [TableName("SecSubject")]
        public class PwdUser : User
        {
            public string PwdHash
            {
                get;
                set;
            }
        }
        #endregion

        #region Public methods

        public override bool Login(ref User user, string auInfo)
        {
            // The user must already be chosen, because a password alone cannot find one.
            if (user == null)
                throw new ArgumentNullException(Properties.Resources.IncorrectPassword);
            if (user.Blocked)
            {
                Audit.Audit.AddEvent(
                        new Audit.Audit.Event(Audit.Audit.Event.Type.SecSystem,
                        Audit.Audit.Event.Importance.Normal,
                        user,
                        Properties.Resources.PwdStrategy_Login_BlockedUserAttempt));
                return false;
            }
            // Both branches give an empty string for empty input, and null also hashes to empty,
            // matching the value a reset stores.
            var hash = (auInfo == "") ? auInfo : GetAuHash(auInfo);
            string hashSavedPwd;

            using (var db = new DbManager())
            {
                
                var userId = user.Id;
                var query = from _ in db.GetTable<PwdUser>()
                            where _.Id == userId
                            select _.PwdHash;

                hashSavedPwd = query.FirstOrDefault();
                // The hash here is never null, so a missing row, which yields null, fails the
                // comparison.
                return hashSavedPwd == hash;
            }
        }

        public override void ModifyAuInfo(User user, string auInfo)
        {
            // Unlike the card strategy, there is no uniqueness check here. An empty or null
            // password stores an empty hash.
            var hash = GetAuHash(auInfo);

            using (var db = new DbManager())
            {
                db.GetTable<PwdUser>()
                    .Where(_ => _.Id == user.Id)
                    .Set(_ => _.PwdHash, () => hash)
                    .Update();
            }
        }

        /// <summary>
        /// Maps the permission check to the security object declared on the base method, the same
        /// one the card strategy uses.
        /// </summary>
        [SecurityObjectMapping(typeof(AuStrategy))]
        public override void ResetAuInfo(User user)
        {
            base.ResetAuInfo(user);
        }

        #endregion
    }
}
