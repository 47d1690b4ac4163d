/*
 * Purges old rows from a SQL Server database in a fixed sequence of steps, and reports each step
 * through a callback that receives a label, a percent, a running delete count and the elapsed
 * time. DoDataDelete drives the sequence. Small date-filtered deletes run directly, while large
 * dated tables go through DeleteForLongTime, which deletes one day at a time. Around the
 * transaction and check deletes, foreign-key checks are switched off and nonclustered indexes are
 * disabled through AlterIndex, then both are restored in finally blocks. Last, inactive clients
 * are removed in batches of up to 1000 ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AAASecurity.Audit;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using static Belvinix.Core.Data.Access.QueryObjects.GlobalIdQuery;

using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.ItfClasses.Base;

using Belvinix.Core.Data.Model.Procat;

using Belvinix.Core.Data.Model.Procat.Reservation;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Model.Transactions;
using DordaRex.Hardware;
using System.Collections.Concurrent;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Kursovki;
using Belvinix.Core.Data.Model.MoneyStocks;

namespace Belvinix.Core.Data.Access.DbMaintenance
{
	/// <summary>
	/// Вспомогательный класс обслуживания базы данных
	/// </summary>
	public static class SkiDbMaintenanceHelper
	{
		#region DoDataDelete

		/// <summary>
		/// Выполнение удаление старых данных (добвленных ранее указанной даты)
		/// </summary>
		/// <param name="db">DbManager для выполнения удаления</param>
		/// <param name="to">Дата до которой следует удалять данные</param>
		/// <param name="notifier">Обработчик прогресса</param>
		public static void DoDataDelete(DbManager db, DateTime to, Action<string, int, int, TimeSpan> notifier)
		{
			// One stopwatch is shared by onNotify and the whole method. A 0% notice restarts it
			// and a 100% notice stops it, so only the finishing notice of a step carries that
			// step's duration.
			var sw = new Stopwatch();
			Action<string, int, int> onNotify = (s, pp, dd) =>
			{
				if (0 == pp)
				{
					sw.Reset();
					sw.Start();
				}
				if (100 == pp)
				{
					sw.Stop();
				}
				// For example, onNotify(label, 0, 0) resets and starts the timer, and
				// onNotify(label, 100, 5) stops it and passes its elapsed time. Any other percent
				// passes a zero TimeSpan.
				var elapsed = (100 == pp) ? sw.Elapsed : new TimeSpan();
				notifier.Invoke(s, pp, dd, elapsed);
			};

			int delTimes;

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Defects, 0, 0);

			// Delete returns the number of affected rows, which becomes the count in the 100%
			// notice.
			delTimes = db.GetTable<Defect>().Where(_ => _.Time < to).Delete();

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Defects, 100, delTimes);

			// DeleteForLongTime returns false when no row matches the cutoff. A bare 0%/100% pair
			// with a zero count then still reports the step as finished.
			if (!DeleteForLongTime<HardwareEvent>(db, to, "Time", notifier,
				Properties.Resources.SkiDbMaintenance_DoDataDelete_HardwareEvents))
			{
				onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_HardwareEvents, 0, 0);
				onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_HardwareEvents, 100, 0);
			}

			// The property name is resolved by reflection when the expression is built, so it must
			// match a property or field of Audit.Event, or the call throws.
			if (!DeleteForLongTime<Audit.Event>(db, to, "DateTime", notifier,
				Properties.Resources.SkiDbMaintenance_DoDataDelete_Audit))
			{
				onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Audit, 0, 0);
				onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Audit, 100, 0);
			}

			onNotify(Properties.Resources.SkiDbMaintenanceHelper_DoDataDelete_StoredPledge, 0, 0);
			// Only pledges that are already inactive and were returned before the cutoff go.
			// Active pledges stay, and they later stop their client from being deleted.
			delTimes = db.GetTable<StoredPledge>()
				.Where(_ => (!_.IsActive && _.ReturnTime < to)).Delete();
			onNotify(Properties.Resources.SkiDbMaintenanceHelper_DoDataDelete_StoredPledge, 100, delTimes);

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Kursovka, 0, 0);
			delTimes = db.GetTable<Kursovka>()
				.Where(_ => _.End < to).Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Kursovka, 100, delTimes);

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_MoneyPledge, 0, 0);
			// Rows with no ReturnTime are kept whatever their give-out time.
			delTimes = db.GetTable<MoneyPledgeDetail>()
				.Where(_ => _.ReturnTime != null && _.GiveOutTime < to).Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_MoneyPledge, 100, delTimes);

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_LeaseOrders, 0, 0);
			delTimes = db.GetTable<OrderDetail>()
				.Where(_ => _.ReturnTime != null && _.GiveOutTime < to).Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_LeaseOrders, 100, delTimes);

			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_BookingSpan, 0, 0);
			delTimes = db.GetTable<BookingSpan>()
				.Where(_ => _.To < to).Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_BookingSpan, 100, delTimes);

			//Удаляем данные ключа репликации
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_GlobalId, 0, 0);
			// The replication key table is cleared completely, with no date filter.
			delTimes = db.GetTable<GlobalId>().Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_GlobalId, 100, delTimes);

			try
			{
				// Constraint checks are switched off on both transaction tables so that their rows
				// can be bulk-deleted without FK failures.
				db.SetCommand(@"ALTER TABLE [MasterTransaction] NOCHECK CONSTRAINT ALL").ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [TransactionDetail] NOCHECK CONSTRAINT ALL").ExecuteNonQuery();

				//Дополнительно включаем foreign key FK_TransactionDetail_MasterTransaction который вырубается при отключении всех ключей
				db.SetCommand(@"ALTER TABLE [TransactionDetail] CHECK CONSTRAINT FK_TransactionDetail_MasterTransaction").ExecuteNonQuery();

				// Nonclustered indexes, but not the primary key, are disabled before the bulk
				// delete, and they are rebuilt in the finally block.
				DisableIndex(db, "TransactionDetail", false, notifier);
				DisableIndex(db, "MasterTransaction", false, notifier);

				// Transactions are deleted by TransTime, one day per pass.
				if (!DeleteForLongTime<MasterTransaction>(db, to, "TransTime", notifier,
					Properties.Resources.SkiDbMaintenance_DoDataDelete_Transactions))
				{
					onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Transactions, 0, 0);
					onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Transactions, 100, 0);
				}
			}
			finally
			{
				// The finally block runs even when a delete throws, so indexes are rebuilt and
				// constraints re-enabled. In T-SQL, CHECK CONSTRAINT without WITH CHECK re-enables
				// constraints without validating the rows already present.
				sw.Stop();
				RestoreIndex(db, "TransactionDetail", false, notifier);
				RestoreIndex(db, "MasterTransaction", false, notifier);

				db.SetCommand(@"ALTER TABLE [MasterTransaction] CHECK CONSTRAINT ALL").ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [TransactionDetail] CHECK CONSTRAINT ALL").ExecuteNonQuery();
			}

			try
			{
				db.SetCommand(@"ALTER TABLE [MasterTransaction] NOCHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				// Only FK_ReturnCheckDetail is switched off on CheckDetail, but the finally block
				// re-enables every CheckDetail constraint.
				db.SetCommand(@"ALTER TABLE [CheckDetail]       NOCHECK CONSTRAINT FK_ReturnCheckDetail")
					.ExecuteNonQuery();

				// Checks are filtered by their "Data" member, which must hold a date comparable to
				// the cutoff.
				if (!DeleteForLongTime<ClassCheck>(db, to, "Data", notifier,
					Properties.Resources.SkiDbMaintenance_DoDataDelete_Check))
				{
					onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Check, 0, 0);
					onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_Check, 100, 0);
				}
			}
			finally
			{
				db.SetCommand(@"ALTER TABLE [MasterTransaction] CHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [CheckDetail]       CHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
			}
			sw.Stop();
			//Удаляем давние резервы
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_LeaseReservation, 0, 0);
			// Reservations whose DateTo falls before the cutoff are removed.
			delTimes = db.GetTable<ReservationOrder>()
				.Where(_ => _.DateTo < to).Delete();
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_LeaseReservation, 100, delTimes);
			//Удаляем клиентов!!!
			var total = db.GetTable<SuperAccount>()
				.Count(_ => _.Type == SuperAccountType.Client && _.LastTransactionTime < to);
			// deleted counts the client ids visited, not the rows removed. lastClinetId is the
			// paging cursor, so each batch starts after the last id handled.
			int deleted = 0;
			int lastClinetId = 0;

			var saa = SuperAccountAccessor.CreateInstance();
			//Деактивируем все права доступа и расписание
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_DeactivateRights, 0, 0);
			// Rights and schedules are deactivated before the client loop and reported at 0, 50
			// and 100 percent.
			saa.DeactivateRights(db);
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_DeactivateRights, 50, 0);
			saa.DeactivateTimable(db);
			onNotify(Properties.Resources.SkiDbMaintenance_DoDataDelete_DeactivateRights, 100, 0);
			double progress = 0;

			try
			{
				delTimes = 0;
				// The timer is restarted so that elapsed time in the client notices covers only
				// this phase.
				sw.Reset();
				sw.Start();
				db.SetCommand(@"ALTER TABLE [MasterTransaction] NOCHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [SuperAccount]      NOCHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [OrderDetail]       NOCHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				// The loop ends when the counted total has been visited, or earlier when a batch
				// comes back empty.
				while (deleted < total)
				{
					// Each batch fetches up to 1000 matching client ids above the cursor.
					List<int> ids = db.GetTable<SuperAccount>().Where(
						_ =>
						(_.Type == SuperAccountType.Client) && (_.Id > lastClinetId) &&
						(_.LastTransactionTime < to))
						.Select(_ => _.Id).Take(1000).ToList();
					if (ids.Count == 0)
						break;
					// For example, with total 2500 and deleted 1000, progress is 40.
					progress = (double) deleted/total*100;
					foreach (var id in ids)
					{
						// A notice is sent before each client is processed, and a second one
						// follows processing of accounts that pass the pledge check.
						notifier.Invoke(Properties.Resources.SkiDbMaintenance_DoDataDelete_Clients,
							(int) progress, delTimes, sw.Elapsed);
						deleted += 1;
						progress = (double) deleted/total*100;
						lastClinetId = id;
						// The full account is reloaded. A missing account or a discount-card
						// holder is skipped, but it still counts toward deleted.
						var sa = saa.SelectByKey(db, id);
						if ((sa != null) && (!sa.DiscountCard))
						{
							// A client with any active stored pledge is left completely untouched.
							if (!db.GetTable<StoredPledge>()
								.Any(_ => _.IsActive && _.SuperAccountId == sa.Id))
							{
								//Костыль N1: сделано из соображрений задержки удаления и переделки 
								//			в DordaRex на кэширование счетов вместо лукапов  
								//			выбираем все стоки аккаунта и смотрим, чтобы счет 
								//			мог быть удалённым согласно баг-фиксом 14.03. 
								//			Почему то в этом месте смотря своими глазами на 
								//			AccountStock.RemoveClient. ты как то по-другому 
								//			работает. Но авлалисы совпадают.

								//Костыль N2: распространяется еще и на брони мест на концертах,
								//костыль номер два
								bool noDelete = sa.AccountStocks.Any(a => a.BlocksClientDelete(true, to));
								// Open booking spans are looked up only when none of the account
								// stocks already blocks deletion.
								if (!noDelete)
								{
									//костыль номер два в том чтобы искать клиентов, имеющих открытые брони в будущем
									noDelete = db.GetClientOpenSpans(id, to).Select(bs => bs.Id).Any();
								}

								// For a full delete, account stocks, the payment-card lookup and
								// the relations go first, and the account row itself goes last.
								if (!noDelete)
								{
									try
									{
										//Отношения счетов удаляем, в остальном убираем все CASCADE'ы
										delTimes += db.GetTable<AccountStock>()
											.Where(_ => _.Owner.Id == id).Delete();

										// A PersonalInfoId of 0 means there is no payment card to
										// clear.
										if (sa.PersonalInfoId != 0)
										{
											//Если существует платежь карта клиента, считаем что у клиента больше ничего нет - 
											//эти клиенты появляются только при продаже и ни к каким счетам в дальнейшем не привязываются
											db.GetTable<LookupInterface>().Where(_ => _.LookupType == StockName.PaymentCard && _.Stock.Id == sa.PersonalInfoId).Delete();
										}

										delTimes += db.GetTable<SuperAccountRelation>()
											.Where(_ => (_.ParentSuperAccount.Id == id) || (_.SlaveSuperAccount.Id == id))
											.Delete();

										delTimes += db.GetTable<SuperAccount>().Where(_ => _.Id == id).Delete();
									}
									catch (DataException e)
									{
										// The error is rethrown with the client id added. This
										// aborts the whole client phase, and the finally block
										// still restores the constraints.
										throw new DataException(Properties.Resources.SkiDbMaintenanceHelper_DoDataDelete_ErrorDelecingClient + id + ": " + e.Message, e);
									}
								}
								else
								{
									// When deletion is blocked, the client stays. Each stock that
									// does not block under BlocksClientDelete(false, to) is
									// deleted on its own, and a failure is reported and skipped.
									foreach (var stock in sa.AccountStocks)
									{
										try
										{
											if (stock.BlocksClientDelete(false, to))
											{
												continue;
											}
											delTimes += db.GetTable<AccountStock>()
												.Where(_ => _.Id == stock.Id).Delete();
										}
										catch (DataException e)
										{
											notifier.Invoke(
												String.Format(
													Properties.Resources.SkiDbMaintenanceHelper_DoDataDelete_ErrorDeletingStock,
													stock.Id, stock.StockType, (object) e.Message),
												0, 0, sw.Elapsed);
										}
									}
								}
								notifier.Invoke(
									Properties.Resources.SkiDbMaintenance_DoDataDelete_Clients,
									(int) progress, delTimes, sw.Elapsed);
							}
						}
					}
				}
			}
			finally
			{
				// Constraint checks on all three tables are re-enabled whether the loop finished
				// or threw.
				db.SetCommand(@"ALTER TABLE [MasterTransaction] CHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [SuperAccount]      CHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
				db.SetCommand(@"ALTER TABLE [OrderDetail]       CHECK CONSTRAINT ALL")
					.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Builds a filter for "member &lt;= to" from the member name, takes the minimum and
		/// maximum matching times, and deletes day by day from the first day to the end. If rows
		/// run from day D 08:00 to D+2 15:00 and to is later, tableTo becomes midnight of D+3 and
		/// spanDays is 3. That gives three passes, reported as 33, 66 and 100 percent. The method
		/// returns false only when nothing matches.
		/// </summary>
		private static bool DeleteForLongTime<T>(DbManager db, DateTime to,
			string propertyName, Action<string, int, int, TimeSpan> notifier, string messageText)
			where T : class
		{
			var par = System.Linq.Expressions.Expression.Parameter(typeof (T), "_");
			var raw = System.Linq.Expressions.Expression.PropertyOrField(par, propertyName);

			var filter = System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(
				System.Linq.Expressions.Expression.LessThanOrEqual(raw,
					System.Linq.Expressions.Expression.Constant(to)), par);

			var aggregat = System.Linq.Expressions.Expression.Lambda<Func<T, DateTime?>>(
				System.Linq.Expressions.Expression.Convert(raw, typeof (DateTime?)), par);

			var sw = new Stopwatch();
			int delTimes = 0;

			// The value is converted to DateTime? so that Min and Max yield null instead of
			// throwing when no row matches.
			DateTime? tableFrom = db.GetTable<T>().Where(filter).Min(aggregat);
			var base1 = db.GetTable<T>().Where(filter).Max(aggregat);
			DateTime tableTo = (base1.HasValue ? base1.GetValueOrDefault() : to).Date;
			// When to is later than midnight of the last day, one day is added so the partial last
			// day is covered. If to is exactly that midnight, nothing is added.
			if ((to - tableTo).TotalDays > 0)
			{
				tableTo = tableTo.AddDays(1);
			}

			if (tableFrom != null)
			{
				double spanDays = (tableTo - tableFrom.Value.Date).TotalDays;
				int currentDay = 0;

				DateTime limit = tableFrom.Value.Date;
				delTimes = 0;
				sw.Reset();
				sw.Start();
				double progress = 0;

				while (limit < tableTo)
				{
					// Each pass notifies twice: before its delete with the previous percent, and
					// after it with the new percent and the updated count.
					notifier.Invoke(messageText, (int) progress, delTimes, sw.Elapsed);

					currentDay += 1;
					progress = currentDay/spanDays*100;
					limit = limit.AddDays(1);
					// Each pass deletes everything strictly before the next midnight, so earlier
					// days already emptied cost nothing and the final pass stays within the
					// inclusive filter.
					var endLimit = System.Linq.Expressions.Expression.Lambda<Func<T, bool>>(
						System.Linq.Expressions.Expression.AndAlso(filter.Body,
							System.Linq.Expressions.Expression.LessThan(raw,
								System.Linq.Expressions.Expression.Constant(limit))), par);
					delTimes += db.GetTable<T>().Where(endLimit).Delete();

					notifier.Invoke(messageText, (int) progress, delTimes, sw.Elapsed);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Applies DISABLE to the table's nonclustered indexes.
		/// </summary>
		private static void DisableIndex(DbManager db, string table, bool includePrimaryKey,
			Action<string, int, int, TimeSpan> notifier)
		{
			AlterIndex(db, table, "DISABLE", notifier,
				Properties.Resources.SkiDbMaintenanceHelper_DisableIndex, includePrimaryKey);
		}

		/// <summary>
		/// Applies REBUILD, which in SQL Server also re-enables a disabled index.
		/// </summary>
		private static void RestoreIndex(DbManager db, string table, bool includePrimaryKey,
			Action<string, int, int, TimeSpan> notifier)
		{
			AlterIndex(db, table, "REBUILD", notifier,
				Properties.Resources.SkiDbMaintenanceHelper_RestoreIndex, includePrimaryKey);
		}

		private static void AlterIndex(DbManager db, string table, string action,
			Action<string, int, int, TimeSpan> notifier, string message, bool includePrimaryKey,
			params string[] skip)
		{
			// Reads the table's nonclustered index names from the SQL Server catalog views,
			// passing the table name as a parameter. Primary-key indexes are excluded unless
			// includePrimaryKey is true.
			List<string> idx = db.SetCommand(string.Format(@"
SELECT sys.indexes.name 
FROM 
    sys.indexes
JOIN 
    sys.objects 
    ON sys.indexes.object_id = sys.objects.object_id
WHERE 
sys.indexes.type_desc = 'NONCLUSTERED'
{0}
AND sys.objects.name = @table", includePrimaryKey ? "" : "AND sys.indexes.is_primary_key = 0"),
				db.Parameter("@table", table))
				.ExecuteScalarList<string>();

			var sw = new Stopwatch();
			sw.Start();
			double count = idx.Count;
			// Skip names are matched case-insensitively. The calls shown here pass none.
			var skips = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string s in skip)
				skips.Add(s);
			for (int i = 0; i < count; i++)
			{
				// With 4 indexes and i = 1, the notices report 25 before the ALTER and 50 after
				// it.
				notifier(message, (int) ((i)/count*100), 0, sw.Elapsed);
				var item = idx[i];
				if (!skips.Contains(item))
				{
					// Names are bracket-quoted with any ] doubled, so they stay valid T-SQL
					// identifiers.
					db.SetCommand(string.Format("ALTER INDEX [{0}] ON [{1}] {2}",
						item.Replace("]", "]]"), table.Replace("]", "]]"), action))
						.ExecuteNonQuery();
				}
				notifier(message, (int) ((i + 1)/count*100), 0, sw.Elapsed);
			}
		}

		#endregion

	}
}
