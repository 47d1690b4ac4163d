/*
 * Extra per-user data keyed by UserExtensionId, which shares its key with a related User and holds
 * a cash desk id, along with the names used in audit records.
 */
using System;
using AAASecurity;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.Users
{
    [Serializable]
    public abstract class UserExtension : Stock
    {
        /// <summary>
        /// Related through UserExtensionId to SubjectID and left out of generated SQL.
        /// </summary>
        [Relation("UserExtensionId", "SubjectID"), SqlIgnore]
        public abstract User User { get; set; }

        /// <summary>
        /// The key is the related User's Id in both directions, so reading or writing Id without a
        /// User throws NullReferenceException.
        /// </summary>
        [MapField("UserExtensionId"), PrimaryKey]
        public override int Id
        {
            get { return User.Id; }
            set { User.Id = value; }
        }

        [Nullable]
        public abstract int CashDeskId { get; set; }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.UserExtension_GetAuditEntityName;
        }

        public override string GetAuditName()
        {
            // Joins the entity name, the user name and the user id after '#'. Without a User, the
            // name becomes "????" and the id 0.
            return string.Format(@"{0} {1} #{2}",
                                 GetAuditEntityName(),
                                 User != null ? User.Name : @"????",
                                 User != null ? User.Id : 0);
        }
    }
}
