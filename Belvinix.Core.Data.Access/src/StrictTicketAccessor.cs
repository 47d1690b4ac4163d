/*
 * Reads and inserts strict-reporting ticket records, which are identified by series and number.
 * Select finds the row by series, number and stock type, then reloads it by its Code. Insert
 * validates the ticket first.
 */
using System;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.StrictTickets;
using BLToolkit.Data;
using Belvinix.Common;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Менеджер таблицы бланков строгой отчетности
	/// </summary>
	public abstract class StrictTicketAccessor : CardAccessorBase<StrictTicket, Card, StrictTicketAccessor>
	{
		protected static StrictTicket SelectInternal(DbManager db, string set, int number)
		{
			return db
				.GetTable<StrictTicket>()
				.Where(t => t.TicketSet == set && t.TicketNumber == number).Where(t => t.StockType == StockName.StrictTicket)
				.FirstOrDefault();
		}
		public StrictTicket Select(DbManager db, string set, int number)
		{
			var obj = SelectInternal(db, set, number);
			if (obj == null)
			{
				return obj;
			}

			// The first query only locates the Code. The returned object comes from SelectByCode.
			return (StrictTicket)SelectByCode(db, obj.Code);
		}
		public StrictTicket Select(string set, int number)
		{
			return this.Exec(Select, set, number);
		}

		public override int Insert(DbManager db, StrictTicket newObj)
		{
			var obj = newObj;
			if (obj != null)
			{
				// A null object skips this check and goes to the base. For example, an empty
				// series or a number of 0 throws.
				if (string.IsNullOrEmpty(obj.TicketSet) || obj.TicketNumber <= 0)
				{
					throw new InvalidOperationException($"Неверный билет строгой отчетности: серия {obj.TicketSet}; номер {obj.TicketNumber}; код: {obj.Code}");
				}
			}

			return base.Insert(db, newObj);
		}
	}
}
