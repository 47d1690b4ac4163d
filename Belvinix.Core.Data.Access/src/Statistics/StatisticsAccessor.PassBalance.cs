using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Core.Data.Model.PaidZones;

namespace Belvinix.Core.Data.Access.Statistics
{
	public abstract partial class StatisticsAccessor
	{
		/// <summary>
		/// Баланс проходов за окно [fromTime, toTime) по платным зонам (ключ - Id зоны): входы - посещения,
		/// начатые в окне; выходы - посещения, начатые в окне и уже закрытые (без остатка).
		/// </summary>
		public PassBalance GetPassBalance(DbManager db, DateTime fromTime, DateTime toTime)
		{
			var visits = db.GetTable<PaidZoneVisit>()
				.Where(_ => _.StockType == StockName.PaidZoneVisitBack && _.EnterTime >= fromTime && _.EnterTime < toTime && !_.Owner.IsStuff);

			return new PassBalance
			{
				Enters = visits.GroupBy(_ => _.StockCategory.Id).Select(g => new { g.Key, Count = g.Count() }).ToList()
					.Select(g => new KeyValuePair<int, int>(g.Key, g.Count)).ToList(),
				Exits = visits.Where(_ => _.Amount <= 0).GroupBy(_ => _.StockCategory.Id).Select(g => new { g.Key, Count = g.Count() }).ToList()
					.Select(g => new KeyValuePair<int, int>(g.Key, g.Count)).ToList()
			};
		}
	}
}
