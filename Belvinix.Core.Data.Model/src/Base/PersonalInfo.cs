/*
 * Maps a client's personal data row and builds two display names from the last, first and second
 * name parts. Name joins all three; ShortName keeps the last name in full and reduces the others
 * to initials.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Личные данные клиента
    /// </summary>
    [TableName("PersonalInfo")]
    [MapField("PersonalInfoId", "Id")]
    public abstract class PersonalInfo : Stock
    {
        /// <summary>
        /// Id of the owning account; the insurance query follows the link the other way, through
        /// SuperAccount.PersonalInfoId.
        /// </summary>
        public abstract int SuperAccountId { get; set; }

        [Nullable] public abstract string LastName { get; set; }
        [Nullable] public abstract string FirstName { get; set; }
        [Nullable] public abstract string SecondName { get; set; }
        [Nullable] public abstract DateTime? Birthday { get; set; }
        [Nullable] public abstract string Passport { get; set; }
        [Nullable] public abstract string DrivingLicence { get; set; }
        [Nullable] public abstract string ArmyPassport { get; set; }
        [Nullable] public abstract string Document { get; set; }
        [Nullable] public abstract string Info { get; set; }
        [Nullable] public abstract string Email { get; set; }
        [Nullable] public abstract int? Height { get; set; }
        [Nullable] public abstract int? Weight { get; set; }
        [Nullable] public abstract int? FeetSize { get; set; }
        public abstract bool IsVip { get; set; }

        /// <summary>Фамилия Имя Отчество</summary>
        [MapIgnore]
        public string Name
        {
            // string.Join treats null parts as empty and Trim only removes outer spaces. A missing
            // last name gives "F S", but a missing first name leaves a double space: "L  S".
            get { return string.Join(" ", new[] { LastName, FirstName, SecondName }).Trim(); }
        }

        /// <summary>Фамилия И. О.</summary>
        [MapIgnore]
        public string ShortName
        {
            get
            {
                // Each non-empty part after the last name adds only its first character and a dot,
                // e.g. "L", "Fn", "Sn" gives "L F. S.".
                var name = LastName ?? string.Empty;
                if (!string.IsNullOrEmpty(FirstName))
                    name += " " + FirstName[0] + ".";
                if (!string.IsNullOrEmpty(SecondName))
                    name += " " + SecondName[0] + ".";
                // Trim removes the leading space left when the last name is missing or empty.
                return name.Trim();
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
