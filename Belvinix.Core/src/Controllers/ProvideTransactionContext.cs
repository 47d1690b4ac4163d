/*
 * Holds the state shared while transactions are provided: the insert and detail queries, the
 * collected master transactions, the transaction stack, the master currently being built and the
 * operation time.
 */
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Transactions;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Контекст необходимый при работе с транзакции
    /// </summary>
    internal class ProvideTransactionContext
    {
        public AutoIncrQuery<MasterTransaction> MasterQuery;
        public SqlQuery<TransactionDetail> DetailQuery;
        public System.Collections.Generic.List<MasterTransaction> Masters;
        public TransactionStack Stack;
        public MasterTransaction CurrentMasterTransaction = null;

        public System.DateTime TransTime;
    }
}
