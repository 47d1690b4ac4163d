/*
 * Stores terminal log entries and builds a daily summary of Retail events from them. The overloads
 * without a DbManager pass their DbManager counterparts to Exec, and those counterparts run LINQ
 * calls against the TerminalLog table.
 */
using System;
using System.Collections.Generic;
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Aspects;
using BLToolkit.Common;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;

using Belvinix.Core.Data.Model.Misc;
using System.Linq;
using System.Linq.Expressions;
using BLToolkit.Mapping;
using BLToolkit.EditableObjects;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract class TerminalLogAccessor : DataAccessor
	{
		public static TerminalLogAccessor CreateInstance()
		{
			// The class is abstract, so instances come only from this generic factory.
			return CreateInstance<TerminalLogAccessor>();
		}

		public int Insert(DbManager db, TerminalLog obj)
		{
			// Called by its full name because an unqualified Insert(db, obj) would bind to this
			// method and call itself.
			return BLToolkit.Data.Linq.Extensions.Insert(db, obj);
		}

		public int Insert(TerminalLog obj)
		{
			return this.Exec(Insert, obj);
		}


		public List<TerminalLog> GetReport(DateTime from, DateTime to)
		{
			return this.Exec(GetReport, from, to);
		}

		/// <summary>
		/// Sums Retail events per terminal, device and calendar day over the half-open range [from,
		/// to); each result row carries the day at midnight in Time.
		/// </summary>
		private List<TerminalLog> GetReport(DbManager db, DateTime from, DateTime to)
		{
			// For example, three Retail rows for one terminal and device on the same day, with
			// Count 1, 2 and 3, become one row with Count 6.
			return db.GetTable<TerminalLog>()
				.Where(_ => _.Time >= from && _.Time < to)
				.Where(l => l.Action == TerminalAction.Retail)
				.GroupBy(_ => new { _.TerminalNumber, _.Device, _.Time.Date })
				.Select(gr => new TerminalLog
				{
					Action = TerminalAction.Retail,
					Device = gr.Key.Device,
					TerminalNumber = gr.Key.TerminalNumber,
					Count = gr.Sum(_ => _.Count),
					TotalSum = gr.Sum(_ => _.TotalSum),
					Time = gr.Key.Date
				}).ToList();
		}
	}
}
