/*
 * A card stock: a coded stock whose category is a CardMediaType, exposed as MediaType. Its amount
 * is fixed at 1, and its tag and display name come from the media type. Whether it blocks deleting
 * its client depends on the media type's settings and on an open money pledge detail.
 */
using System;
using System.Collections.Generic;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.Base
{
    [Linked]
    [NonUpdatableEx(FieldName = "Code", OnInsert = false, OnUpdate = true, OnTransactionUpdate = true)]
    public abstract class Card : CategoriedStockWithCode, IAccountTag, ITag
    {
        public List<KeyLockerInfo> LockerInfo;

        /// <summary>
        /// A fresh media type is set and then accepted, so a new card starts with a non-null
        /// MediaType and no pending changes.
        /// </summary>
        protected Card()
        {
            MediaType = TypeAccessor<CardMediaType>.CreateInstance();
            AcceptChanges();
        }

        [MapIgnore]
        public sealed override decimal Amount
        {
            // A card always counts as one unit and assigned amounts are discarded, so Clone's
            // zeroing leaves a cloned card at 1.
            get { return 1; }
            set { return; }
        }

        [Association(
            CanBeNull = false,
            OtherKey = "Id",
            ThisKey = "StockCategory.Id")]
        public CardMediaType MediaType
        {
            // The cast throws if the category is not a CardMediaType.
            get { return (CardMediaType)StockCategory; }
            set { StockCategory = value; }
        }

        /// <summary>Создает карту без кода</summary>
        public static Card CreateInstance()
        {
            return CreateInstance<Card>();
        }

        /// <summary>Создает карту по коду</summary>
        public static Card CreateInstance(string code)
        {
            var card = CreateInstance<Card>();
            card.Code = code;

            return card;
        }

        public override string ToString()
        {
            return Properties.Resources.Card_ToString_Card + Code + " " + Name;
        }

        [MapIgnore]
        public bool IsDiscount
        {
            // True only when the owner is both operatable and flagged as a discount card.
            get { return Owner.IsOperatable && Owner.DiscountCard; }
        }

        /// <summary>Отформатированное отображаемое имя из медиатипа</summary>
        [MapIgnore]
        public string DisplayName
        {
            get
            {
                // An empty DisplayFormat falls back to the code alone; the format can use {1} for
                // the name, so '{0} ({1})' with code 123 and name Gold gives 123 (Gold).
                return string.Format(
                    string.IsNullOrEmpty(MediaType.DisplayFormat) ? "{0}" : MediaType.DisplayFormat, Code, Name);
            }
        }

        /// <summary>
        ///     Показывает был ли вход считан карточкой? Т.е. был на Автоматике, а не введён вручную!
        /// </summary>
        [MapIgnore]
        public bool WasReaded { get; set; }

        public Tag Tag
        {
            get { return MediaType.Tag; }
            // The tag always comes from the media type, and assignments are discarded.
            set { }
        }

        /// <summary>Будет ли блокировать клиента при удалении</summary>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime @when)
        {
            // One-time cards never block deletion. Cards whose codes use CodeEmit.GenerateInDk
            // block it only while an open pledge detail exists for this card in the owner's money
            // currency. All other cards block it.
            if (MediaType.OneTime)
            {
                return false;
            }
            if ((MediaType.CodeEmitType == CodeEmit.GenerateInDk) && MoneyPledge.FindOpenDetail(Owner.AccountStocks, Owner.Money.Currency, this) == null)
            {
                return false;
            }

            return true;
        }
    }
}
