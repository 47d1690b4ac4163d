/*
 * Extends untyped simple data access with applying a decimal delta to an AccountStock, with or
 * without a caller-supplied DbManager.
 */
using BLToolkit.Data;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;

namespace Belvinix.Core.Data.Access.Base
{
	public interface IAccountStockAccessor : ISimpleDataAccess
	{
        void TransactionUpdate(DbManager db, AccountStock a, decimal delta);
		void TransactionUpdate(AccountStock a, decimal delta);
	}
}
