/*
 * Keeps a two-way registry between StockName values and the model types that stand for them, and
 * defines the order of stock names used for transactions. The static constructor fills the
 * name-to-type map. The reverse type-to-name map is built lazily on the first GetStockName call,
 * which the constructor triggers itself. Every lookup by type first goes through GetOrdinalType.
 * It reduces a BLToolkit-generated runtime type to its declared model type and caches the answer
 * under a lock, so instances made through TypeAccessor resolve like their abstract class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Agreements;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.Kursovki;
using Belvinix.Core.Data.Model.StrictTickets;

namespace Belvinix.Core.Data.Model
{
	public sealed class MapDataDictionary
	{
		/// <summary>
		/// Name-to-type map, filled once in the static constructor. Each type must appear under
		/// only one name, because building the reverse map adds every type as a key and a repeated
		/// type would throw.
		/// </summary>
		static readonly Dictionary<StockName, Type> mapDictionary;
		/// <summary>
		/// Reverse of mapDictionary, built on first use by GetStockName and reused afterwards.
		/// </summary>
		static Dictionary<Type, StockName> _typeToStockName;
		/// <summary>
		/// Cache from a runtime type to its declared model type, read and written only inside the
		/// lock in GetOrdinalType.
		/// </summary>
		static Dictionary<Type, Type> _ordinals;
		static readonly object _syncRoot = new object();

		static MapDataDictionary()
		{
			_ordinals = new Dictionary<Type, Type>();
			mapDictionary = new Dictionary<StockName, Type>();
			mapDictionary.Add(StockName.SuperAccount, typeof(SuperAccount));
			mapDictionary.Add(StockName.Money, typeof(Money));
			mapDictionary.Add(StockName.Abonement, typeof(Abonement));
			mapDictionary.Add(StockName.AbonementTypeStock, typeof(AbonementTypeStock));
			mapDictionary.Add(StockName.CountGood, typeof(CountGood));
			mapDictionary.Add(StockName.Facility, typeof(Facility));
			mapDictionary.Add(StockName.CountTicket, typeof(CountTicket));
			mapDictionary.Add(StockName.CountTicketTypeStock, typeof(CountTicketTypeStock));
			mapDictionary.Add(StockName.Inventory, typeof(Inventory));
			mapDictionary.Add(StockName.InventoryGroup, typeof(InventoryGroup));
			mapDictionary.Add(StockName.Currency, typeof(Currency));
			mapDictionary.Add(StockName.AbonementType, typeof(AbonementType));
			mapDictionary.Add(StockName.CountTicketType, typeof(CountTicketType));
			mapDictionary.Add(StockName.CountGoodCategory, typeof(CountGoodCategory));
			mapDictionary.Add(StockName.FacilityType, typeof(FacilityType));
			mapDictionary.Add(StockName.ProcatCategory, typeof(ProcatCategory));
			mapDictionary.Add(StockName.CashDesk, typeof(ServicePoints.CashDesk));
			mapDictionary.Add(StockName.Checkpoint, typeof(Checkpoint));
			mapDictionary.Add(StockName.ProcatService, typeof(ProcatService));
			mapDictionary.Add(StockName.Card, typeof(Card));
			mapDictionary.Add(StockName.MoneyPledge, typeof(MoneyPledge));
			mapDictionary.Add(StockName.DiscountType, typeof(DiscountType));
			mapDictionary.Add(StockName.Discount, typeof(Discount));
			mapDictionary.Add(StockName.PersonalInfo, typeof(PersonalInfo));
			mapDictionary.Add(StockName.Schedule, typeof(Schedule));
			mapDictionary.Add(StockName.Calendar, typeof(Calendar));
			mapDictionary.Add(StockName.TimePattern, typeof(TimePattern));
			mapDictionary.Add(StockName.ProcatCategoryStock, typeof(ProcatCategoryStock));
			mapDictionary.Add(StockName.CardMediaType, typeof(CardMediaType));
			mapDictionary.Add(StockName.LeaseOrder, typeof(LeaseOrder));
			mapDictionary.Add(StockName.OrderDetail, typeof(OrderDetail));
			mapDictionary.Add(StockName.BonusType, typeof(BonusType));
			mapDictionary.Add(StockName.Bonus, typeof(Bonus));
			// InventorySubscription maps to BaseTariff, so looking up BaseTariff by type yields
			// InventorySubscription.
			mapDictionary.Add(StockName.InventorySubscription, typeof(BaseTariff));
			mapDictionary.Add(StockName.StrictTicket, typeof(StrictTicket));
			mapDictionary.Add(StockName.PaidZoneVisit, typeof(PaidZoneVisit));
			mapDictionary.Add(StockName.PaidZoneTime, typeof(PaidZoneTime));
			mapDictionary.Add(StockName.PaidZone, typeof(PaidZone));
			mapDictionary.Add(StockName.Tag, typeof(Tag));
			mapDictionary.Add(StockName.StockTag, typeof(AccountTag));
			mapDictionary.Add(StockName.Resource, typeof(Resource));
			mapDictionary.Add(StockName.ResourceCount, typeof(ResourceCount));
			mapDictionary.Add(StockName.ResourceTime, typeof(ResourceTime));
			mapDictionary.Add(StockName.ClientCategory, typeof(ClientCategory));
			mapDictionary.Add(StockName.Kursovka, typeof(Kursovka));
			mapDictionary.Add(StockName.KursovkaDetail, typeof(KursovkaDetail));
			mapDictionary.Add(StockName.Packet, typeof(Packet));
			mapDictionary.Add(StockName.PacketType, typeof(PacketType));
			mapDictionary.Add(StockName.PacketDetail, typeof(PacketDetail));
			mapDictionary.Add(StockName.Schedule2, typeof(TimingSchedule));
			mapDictionary.Add(StockName.Kkm, typeof(Kkm));
			mapDictionary.Add(StockName.LockerType, typeof(LockerType));
			mapDictionary.Add(StockName.Locker, typeof(Locker));

			// These register into the same map as the direct Add calls above, through the generic
			// helper.
			Add<SuperAccountRelationType>(StockName.SuperAccountRelationType);
			Add<AgreementType>(StockName.AgreementType);
			Add<BookingAccountStock>(StockName.BookingAccountStock);
			Add<AnonimousBookingAccountStock>(StockName.AnonimousBookingAccountStock);
			Add<InsuranceCategory>(StockName.InsuranceCategory);
			Add<Insurance.Insurance>(StockName.Insurance);

			// Called for its side effect: it builds the reverse map during static construction and
			// caches the ordinal entry for Money.
			GetStockName<Money>();
		}

		/// <summary>
		/// Collects the registered non-null types into a new array on every call.
		/// </summary>
		public static Type[] Types
		{
			get
			{
				var list = new List<Type>();
				foreach (var type in mapDictionary.Values)
				{
					if (type != null)
					{
						list.Add(type);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Builds the same array of registered, non-null types as Types, freshly on each call.
		/// </summary>
		public static Type[] ObjectTypes
		{
			get
			{
				var list = new List<Type>();
				foreach (var type in mapDictionary.Values)
				{
					if (type != null)
					{
						list.Add(type);
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// Returns null when the name has no registered type, since TryGetValue leaves the out
		/// value at its default.
		/// </summary>
		public static Type BltObjectType(StockName stockName)
		{
			Type result;
			mapDictionary.TryGetValue(stockName, out result);
			return result;
		}

		/// <summary>
		/// Resolves a type to its StockName. A generated subclass is first reduced to its declared
		/// type, and an unregistered type returns UnknownStock instead of throwing.
		/// </summary>
		public static StockName GetStockName(Type objectType)
		{
			StockName result;
			if (_typeToStockName == null)
			{
				var typeToStockName = new Dictionary<Type, StockName>(mapDictionary.Count);
				foreach (var pair in mapDictionary)
				{
					typeToStockName.Add(pair.Value, pair.Key);
				}
				_typeToStockName = typeToStockName;
			}
			// For example, a runtime subclass created for Money resolves to typeof(Money) here,
			// and so to StockName.Money.
			var ordinalType = GetOrdinalType(objectType);
			if (!_typeToStockName.TryGetValue(ordinalType, out result))
			{
				return StockName.UnknownStock;
			}
			return result;
		}

		/// <summary>
		/// Returns the declared model type behind objectType and caches the result. A null
		/// objectType makes the dictionary lookup throw.
		/// </summary>
		public static Type GetOrdinalType(Type objectType)
		{
			Type ret;
			lock (_syncRoot)
			{
				if (!_ordinals.TryGetValue(objectType, out ret))
				{
					// A type without the generated attribute, checked including inherited
					// attributes, is its own ordinal type.
					if (!objectType.IsDefined(typeof(BLToolkit.TypeBuilder.BLToolkitGeneratedAttribute), true))
					{
						ret = objectType;
					}
					else
					{
						// For a generated type, the object mapper's TypeAccessor reports the type
						// it was built from.
						ret = BLToolkit.Mapping.Map.GetObjectMapper(objectType).TypeAccessor.OriginalType;
					}
					_ordinals.Add(objectType, ret);
				}
			}
			return ret;
		}

		/// <summary>
		/// Typed shortcut; the constraint limits it to AccountStock subclasses.
		/// </summary>
		public static StockName GetStockName<TStock>()
			where TStock : AccountStock
		{
			return GetStockName(typeof(TStock));
		}

		/// <summary>
		/// Registers typeof(T) under name; adding the same name twice throws.
		/// </summary>
		static void Add<T>(StockName name)
		{
			mapDictionary.Add(name, typeof(T));
		}

		/// <summary>
		/// Creates an instance of the type registered for stockName, and passes null to
		/// Stock.CreateInstance when none is registered.
		/// </summary>
		public static Stock CreateStockInstance(StockName stockName)
		{
			return Stock.CreateInstance(BltObjectType(stockName));
		}
	}

	/// <summary>
	/// Orders stock names by their numeric enum value, with MoneyPledge pushed back and LeaseOrder
	/// reversed against InventoryGroup and Packet.
	/// </summary>
	public sealed class StockNameTransactionsComparer : IComparer<StockName>
	{
		/// <summary>
		/// Single shared instance; the constructor is private, so callers go through Instance.
		/// </summary>
		static StockNameTransactionsComparer _instance = new StockNameTransactionsComparer();

		public static StockNameTransactionsComparer Instance
		{
			get
			{
				return _instance;
			}
		}

		private StockNameTransactionsComparer()
		{
		}

		public int Compare(StockName x, StockName y)
		{
			var a = (int) x;
			var b = (int) y;
			// For these two pairs the numeric order is inverted by returning b - a. This test runs
			// before the MoneyPledge substitution.
			if ((x == StockName.LeaseOrder && y == StockName.InventoryGroup)
				|| (x == StockName.InventoryGroup && y == StockName.LeaseOrder)
				|| (x == StockName.LeaseOrder && y == StockName.Packet)
				|| (x == StockName.Packet && y == StockName.LeaseOrder))
			{
				return b - a;
			}
			// MoneyPledge counts as 255, so it sorts after any name whose value is below 255.
			// Against a name of value 10 the result is 255 - 10 = 245.
			if (x == StockName.MoneyPledge)
			{
				a = 255;
			}
			if (y == StockName.MoneyPledge)
			{
				b = 255;
			}
			return a - b;
		}
	}
}
