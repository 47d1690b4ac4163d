using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;

namespace Belvinix.Core.Data.Model.SkiRules
{
    public class TransactionProcessingRule
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public TransactionProcessingRule()
        {
            // The list properties and the wrappers below read straight from Body, so Body must not
            // be set to null.
            Body = new TransactionProcessingRuleBody { ListPayments = new List<AccountStockRule>(), ListGoods = new List<AccountStockRule>()};
        }

        /// <summary>
        /// список Id обрабатываемых программой лояльности категорий товаров
        /// </summary>
        public List<AccountStockRule> ListGoods
        {
            get { return Body.ListGoods; }
            set { Body.ListGoods = value; }
        }

        /// <summary>
        /// список Id обрабатываемых программой лояльности категорий счетов
        /// </summary>
        public List<AccountStockRule> ListPayment
        {
            get { return Body.ListPayments; }
            set { Body.ListPayments = value; }
        }

        [IdentityAttribute]
        [PrimaryKey]
        public int TransactionProcessingRuleId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        /// <summary>
        /// Only Body is stored, as one serialized value; the wrapper properties below are marked
        /// MapIgnore and get their values from it.
        /// </summary>
        [MemberMapper(typeof(SerializationMapper))]
        public TransactionProcessingRuleBody Body { get; set; }

        public class TransactionProcessingRuleBody
        {
            public int MaxUsed { get; set; }
            public int SpanMinutes { get; set; }
            public int ShiftMinutes { get; set; }
            public int PrizeCategoryId { get; set; }
            public StockName PrizeStockType { get; set; }
            public List<AccountStockRule> ListGoods { get; set; }
            public List<AccountStockRule> ListPayments { get; set; }
        }
        public class AccountStockRule
        {
            public Int32 CategoryId { get; set; }
            public Decimal MinAmount { get; set; }
            public StockName StockName { get; set; }
        }

        /// <summary>
        /// Максимально разрешенное кол-во бонусов
        /// </summary>
        [MapIgnore]
        public int MaxUsed
        {
            get { return Body.MaxUsed; } set { Body.MaxUsed = value; }
        }

        /// <summary>
        /// Период использования в минутах
        /// </summary>
        [MapIgnore]
        public int SpanMinutes
        {
            get { return Body.SpanMinutes; } set { Body.SpanMinutes = value; }
        }

        /// <summary>
        /// сдвиг времени получения бонусов
        /// </summary>
        [MapIgnore]
        public int ShiftMinutes
        {
            get { return Body.ShiftMinutes; } set { Body.ShiftMinutes = value; }
        }

        /// <summary>
        /// Тип получаемого бонусного счета. Должен всегда давать значения не <see cref="StockName.Undefined"/>
        /// </summary>
        [MapIgnore]
        public StockName PrizeStockType
        {
            get { return Body.PrizeStockType; } set { Body.PrizeStockType = value; }
        }

        /// <summary>
        /// Тип получаемого бонусного счета, используется только как товар, при работе с счетами, если <see cref="PrizeStockType"/> не предусматривает товаров, возвращает первый вариант списка категорий
        /// </summary>
        [MapIgnore]
        public StockName PrizeGoodStockType
        {
            // If the prize type is not a good, the first category target is used; an empty target
            // list makes First throw.
            get { return PrizeStockType.IsGood() ? PrizeStockType : PrizeStockType.GetCategoryTargets().First(); }
        }

        /// <summary>
        /// Категория получаемого бонусного счета
        /// </summary>
        [MapIgnore]
        public int PrizeCategoryId
        {
            get { return Body.PrizeCategoryId; } set { Body.PrizeCategoryId = value; }
        }
    }
}
