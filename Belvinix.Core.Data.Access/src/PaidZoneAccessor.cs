using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Платные зоны (категории посещений)
	/// </summary>
	public abstract class PaidZoneAccessor : TaggedCategoryAccessorBase<PaidZone, PaidZone, PaidZoneAccessor>
	{
		protected PaidZoneAccessor() { }

		/// <summary>
		/// Число клиентов в зоне сейчас (действующие посещения), без персонала и без входящего клиента.
		/// </summary>
		public int CountVisitsWithoutStuff(PaidZone zone, int clientId)
		{
			return this.Exec(CountVisitsWithoutStuff, zone, clientId);
		}

		public int CountVisitsWithoutStuff(DbManager db, PaidZone zone, int clientId)
		{
			return db.GetTable<PaidZoneVisit>()
				.Count(_ => _.StockCategory.Id == zone.Id && _.Amount > 0 && _.IsActive
					&& _.Owner.Id != clientId && !_.Owner.IsStuff);
		}
	}

	/// <summary>
	/// Посещения платных зон клиентами
	/// </summary>
	public abstract class PaidZoneVisitAccessor : AccountStockAccessorBase<PaidZoneVisit, AccountStock, PaidZoneVisitAccessor>
	{
		protected PaidZoneVisitAccessor() { }
	}

	/// <summary>
	/// Время пребывания клиентов в платных зонах
	/// </summary>
	public abstract class PaidZoneTimeAccessor : AccountStockAccessorBase<PaidZoneTime, AccountStock, PaidZoneTimeAccessor>
	{
		protected PaidZoneTimeAccessor() { }
	}
}
