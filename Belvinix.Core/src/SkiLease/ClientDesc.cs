/*
 * Builds a serializable, flattened view of a client super account for display and transport.
 * CreateFromClientSaHelper reads the account, its first card, personal info, abonements, first
 * discount and category into plain strings and numbers. It also keeps the source account in a
 * non-serialized field. GetClient hands that account back, or reloads it by Id when the field is
 * empty, as it is on a copy that came through serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Every public property is a DataMember, so all of them travel in the data contract; only
    /// _client stays behind.
    /// </summary>
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class ClientDesc
    {

        /// <summary>
        /// Cache for the source account. It is not a DataMember and is marked NonSerialized, so it
        /// is null on deserialized copies until GetClient fills it.
        /// </summary>
        [NonSerialized]
        private SuperAccount _client;

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public int CardId { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public string CardBoardNumber { get; set; }
        [DataMember]
        public string CardCode { get; set; }
        [DataMember]
        public string PersonalInfo { get; set; }
        [DataMember]
        public decimal AmountMoney { get; set; }
        [DataMember]
        public decimal AmountBonus { get; set; }
        /// <summary>
        /// MapIgnore keeps the BLToolkit mapper away from this list, while DataMember still
        /// serializes it.
        /// </summary>
        [DataMember,
         MapIgnore]
        public List<string> AbonementsDesc { get; set; }
        [DataMember]
        public string CardType { get; set; }
        [DataMember]
        public string StoredPledgeInfo { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string Discount { get; set; }


        /// <summary>
        /// Requires a client-type account and a set currentTime; currentTime decides which
        /// abonements are listed and which get the validity mark.
        /// </summary>
        public static ClientDesc CreateFromClientSaHelper(SuperAccount client, DateTime currentTime)
        {
            if(client.Type != SuperAccountType.Client)
                throw new ArgumentException("client is not client");

            if (currentTime == default(DateTime))
                throw new InvalidOperationException("current time not set");

            // A cell number of zero or less shows as "Нет"; cell 3, for example, shows as "Ячейка
            // 3".
            var storedPledgeCell = StoredPledgeController.GetCellNumber(client);

            var result = new ClientDesc
            {
                Name = client.ClientFriendlyName,
                Comment = client.Name,
                Id = client.Id,
                AmountMoney = client.MoneyAmount,
                AmountBonus = client.BonusAmount,
                StoredPledgeInfo = storedPledgeCell <= 0 ? "Нет" : string.
                                    Format("Ячейка {0}", storedPledgeCell)
            };
            result._client = client;
            // Only the first card found is described. With no card, CardId stays 0 and the card
            // strings stay null.
            Card card = client.FindFirst<Card>();
            if (card != null)
            {
                result.CardCode = card.Code;
                result.CardBoardNumber = card.Name;
                result.CardType = card.MediaType.Name;
                result.CardId = card.Id;
            }
            var pi = client.PersonalInfo;

            // Without personal info, PersonalInfo stays null. Otherwise the text is the name, a
            // blank line, a sizes header with tab-indented height, weight and foot size, then each
            // non-empty document as a label line followed by a tab-indented value.
            if (pi != null)
            {
                var sb = new StringBuilder();
                sb.AppendFormat("{0}\n\n", pi.Name);
                sb.AppendLine(CommonResources.Sizes + ":");
                sb.AppendFormat("\t{0}: {1}\n", CommonResources.PersonalInfo_Height, pi.Height);
                sb.AppendFormat("\t{0}: {1}\n", CommonResources.PersonalInfo_Weight, pi.Weight);
                sb.AppendFormat("\t{0}: {1}\n", CommonResources.PersonalInfo_FeetSize, pi.FeetSize);
                if (!string.IsNullOrEmpty(pi.Passport))
                {
                    sb.AppendFormat("{0}:\n\t{1}\n", CommonResources.PersonalInfo_Passport, pi.Passport);
                }
                if (!string.IsNullOrEmpty(pi.DrivingLicence))
                {
                    sb.AppendFormat("{0}:\n\t{1}\n", CommonResources.PersonalInfo_DrivingLicense, pi.DrivingLicence);
                }
                if (!string.IsNullOrEmpty(pi.ArmyPassport))
                {
                    sb.AppendFormat("{0}:\n\t{1}\n", CommonResources.PersonalInfo_ArmyPassport, pi.ArmyPassport);
                }
                if (!string.IsNullOrEmpty(pi.Document))
                {
                    sb.AppendFormat("{0}:\n\t{1}\n", CommonResources.PersonalInfo_Document, pi.Document);
                }
                if (!string.IsNullOrEmpty(pi.Info))
                {
                    sb.AppendFormat("{0}:\n\t{1}\n", CommonResources.PersonalInfo_Info, pi.Info);
                }

                result.PersonalInfo = sb.ToString();
            }

            var abonementDescs = new List<string>();
            foreach (AccountStock sa in client.AccountStocks)
            {
                var abon = sa as Abonement;
                // Only active abonements whose type does not deny an amount are listed.
                if (abon != null && abon.IsActive && !abon.AbonementType.DenyAmount)
                {
                    var isValidForCurrentDate = abon.IsValidForDate(currentTime);
                    // Abonements bound to a time pattern are dropped when not valid at
                    // currentTime; others are listed either way.
                    if (abon.IsTimePatternApplied && !isValidForCurrentDate)
                        continue;
                    if (abon.AbonementType.DenyAmount && abon.Amount <= 0)
                        continue;
                    string name = abon.Name;
                    decimal amount = abon.Amount;
                    // An entry is the name, a space, the amount, and a trailing asterisk when the
                    // abonement is valid at currentTime, for example "Season 5*".
                    string desc = string.Format("{0} {1}{2}", name, amount, isValidForCurrentDate ? "*" : "");
                    abonementDescs.Add(desc);
                }
            }
            result.AbonementsDesc = abonementDescs;
            // Only the first discount counts; with none, Discount stays null.
            var discount = client.FindFirst<Discount>();
            if (discount != null)
            {
                result.Discount = discount.DiscountType.Name;
            }
            result.Category = client.ClientCategory.Name;

            return result;
        }

        public SuperAccount GetClient()
        {
            // Loads the account by Id on first need and caches it, so later calls return the same
            // instance.
            return _client
                   ?? (_client = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(Id));
        }
    }
}
