/*
 * Authenticates a user by card: the credential is the card value stored unchanged in the CardHash
 * column of the SecSubject table, and the match must belong to an unblocked user. Instances come
 * from BLToolkit's TypeAccessor because the class is abstract and its reset method carries aspect
 * attributes. Assigning a card first checks that no other user already holds it, and empty values
 * are never accepted for login.
 */
using System;
using System.Linq;
using System.Windows;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

using AAASecurity.Authorization;
using AAASecurity.Configuration.UI;

namespace AAASecurity.Authentification
{
    public abstract partial class CardStrategy : AuStrategy
    {
        public static CardStrategy CreateInstance()
        {
            return TypeAccessor.CreateInstance<CardStrategy>();
        }

        #region Nested objects

        [TableName("SecSubject")]
        public class CardUser : User
        {
            public string CardHash
            {
                get;
                set;
            }
        }
        #endregion

        #region Public methods

        public override bool Login(ref User user, string auInfo)
        {
            // The user passed in by reference is ignored and overwritten with the card's owner.
            // The result is false when the lookup yields no user.
            user = Login(auInfo);
            return user != null;
        }

        public User Login(string auInfo)
        {
            // An empty value throws rather than match users whose card was reset to empty.
            if (string.IsNullOrEmpty(auInfo))
                throw new ArgumentException(Properties.Resources.IncorrectAuInfo);

            using (var db = new DbManager())
            {
                var query = from _ in db.GetTable<CardUser>()
                            where _.CardHash == auInfo && !_.Blocked
                            select _.Name;
                // Only the name is selected here. The full user is then reloaded by name through
                // the subject manager on the same connection.
                var login = query.FirstOrDefault();
                return SecSubjectManager.GetUserByName(login, db);
            }
        }

        public override void ModifyAuInfo(User user, string auInfo)
        {
            // An empty value skips the ownership check and is written as given, which clears the
            // card.
            if (!string.IsNullOrEmpty(auInfo))
            {
                var userByCard = Login(auInfo);
                // Reassigning a card to its current holder is allowed. Any other holder causes a
                // security exception that names them.
                if (userByCard != null && userByCard.Id != user.Id)
                    throw new SecurityException(Properties.Resources.CardIsGivenToTheUser + userByCard.Name);
            }

            using (var db = new DbManager())
            {
                db.GetTable<CardUser>()
                    .Where(_ => _.Id == user.Id)
                    .Set(_ => _.CardHash, auInfo)
                    .Update();
            }
        }

        /// <summary>
        /// Maps the permission check to the security object declared on the base method, so both
        /// strategies share one reset permission.
        /// </summary>
        [SecurityObjectMapping(typeof(AuStrategy))]
        public override void ResetAuInfo(User user)
        {
            base.ResetAuInfo(user);
        }

        #endregion

        #region Public properties

        [MapIgnore]
        public sealed override bool SupportsEmptyAuInfo
        {
            get
            {
                // Fixed at false because a card login needs a non-empty value, which Login
                // enforces by throwing.
                return false;
            }
        }

        #endregion

        #region Virtuals

        public override UserForm GetUserForm(string appName)
        {
            return new CardAuForm(this, appName);
        }

        #endregion
    }
}
