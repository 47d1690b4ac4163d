/*
 * Row type that BLToolkit fills from the rows of sp_reportSuperAccountTransactions when
 * SuperAccountTransactionsList runs, matching columns to these public fields by name.
 */
using System;
using Belvinix.Common;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access.Reports.Client
{
    public class TransactionViewEntry
    {
        public int MasterTransactionId;

        public DateTime TransTime;

        /// <summary>
        /// A database NULL in this column becomes StockName.Undefined, so readers must test for
        /// Undefined rather than null; GoodStockTypeIdTo follows the same rule.
        /// </summary>
        [Nullable, NullValue(StockName.Undefined)] public StockName StockTypeIdFrom;
        public int StockInfoIdFrom;
        public int TransactionSuperAccountIdFrom;

        public decimal Amount;
        public decimal AbsAmount;

        public string Comment;

        public string PayName;

        [Nullable, NullValue(StockName.Undefined)] public StockName GoodStockTypeIdTo;

        public int GoodStockInfoIdFrom;
        public int GoodStockInfoIdTo;

        public int GoodSuperAccountIdTo;

        public decimal GoodAmount;
        public string GoodName;

        public SuperAccountType ContractorType;
        public int ContractorId;
        public string Comtractor;

        public int StockInfoIdTo;

        public bool IsOffline;

        public int ServicePointId;

        public string ServicePointName;
    }
}
