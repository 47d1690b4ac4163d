/*
 * Report accessor built on BLToolkit's DataAccessor, whose abstract methods get bodies at runtime
 * that run a stored procedure or inline SQL and map the result to a DataTable or a typed list.
 * Callers get instances from CreateInstance, which opens a DbManager inside a read-uncommitted
 * transaction with a 300-second command timeout. DoDisposeDbManager releases that connection when
 * the caller is done.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Belvinix.Common;
using Belvinix.Core.Data.Model;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access.Reports.Client
{
	public abstract class ClientTransactionAccessor : DataAccessor
	{
		#region Select
		[SprocName("sp_reportSuperAccountTransactions")]
		protected abstract DataTable SuperAccountTransactionsInternal(int sa, DateTime from, DateTime to);

		[SprocName("sp_reportSuperAccountTransactions")]
		public abstract List<TransactionViewEntry> SuperAccountTransactionsListInternal(int sa, DateTime from, DateTime to);
		#endregion
	
		#region GetCardGiveHistory
		[SqlQuery(@"SELECT mt.TransTime, td.StockInfoIdFrom CardId, @code Code, td.SuperAccountIdTo 
						FROM TransactionDetail td 
						INNER JOIN SuperAccount      sa ON sa.SuperAccountId      = td.SuperAccountIdFrom AND sa.Type = 1
						INNER JOIN MasterTransaction mt ON mt.MasterTransactionId = td.MasterTransactionId
						WHERE td.StockInfoIdFrom = (SELECT TOP 1 AccountStockId FROM AccountStock c WHERE c.StockType IN (21, 40) AND c.Code = @code)
						")]		
		public abstract List<CardHistoryHelper> GetCardGiveHistory(string code);
		#endregion

		#region ClientTotals
		/// <summary>
		/// Without a SprocName attribute, the procedure name comes from GetSpName below.
		/// </summary>
		public abstract DataTable ClientTotals(int sa, DateTime from, DateTime to, bool hideZeroes);
		#endregion

		#region ClientTotals
		public abstract DataTable ClientTotals_v2(int sa, DateTime from, DateTime to, bool hideZeroes);
		#endregion

		#region InventoryUse
		[SprocName("sp_reportInvantoryUse")]
		public abstract DataTable InventoryUse(int sa, DateTime from, DateTime to);
		#endregion

		#region ClientPaidZoneVisit
		public abstract DataTable ClientPaidZoneVisit(int sa, DateTime from, DateTime to);
		#endregion

		/// <summary>
		/// Prefixes sp_report to the name the base class derives, so a derived name of ClientTotals
		/// becomes sp_reportClientTotals.
		/// </summary>
		protected override string GetSpName(Type type, string actionName)
		{
			return "sp_report" + base.GetSpName(type, actionName);
		}

		#region SpReport
		public DataTable SuperAccountTransactions(int sa, DateTime from, DateTime to)
		{
			return SuperAccountTransactionsInternal(sa, from, to);
		}

		public List<TransactionViewEntry> SuperAccountTransactionsList(int sa, DateTime from, DateTime to)
		{
			return SuperAccountTransactionsListInternal(sa, from, to);

		}
		#endregion

		#region CreateInstance
		public static ClientTransactionAccessor CreateInstance()
		{
			return CreateInstance(true);
		}

		public static ClientTransactionAccessor CreateInstance(bool disposeDbManager)
		{
			var dbManager = new DbManager();
			dbManager.InitCommand += db_InitCommand;
			// Read-uncommitted lets long reports read without waiting on row locks, at the price
			// of possibly seeing changes that are later rolled back.
			dbManager.BeginTransaction(IsolationLevel.ReadUncommitted);
			return CreateInstance<ClientTransactionAccessor>(dbManager, disposeDbManager);
		}

		private static void db_InitCommand(object sender, InitCommandEventArgs ea)
		{
			ea.Command.CommandTimeout = 300;
		}
		#endregion

		#region DoDisposeDbManager
		public void DoDisposeDbManager()
		{
			var db = GetDbManager();
			if(db != null) Dispose(db);
		}
		#endregion
	}
}
