/*
 * Resolves which data-accessor class serves a given stock kind or model type, and creates accessor
 * instances on demand. The static constructor fills two lookup tables once, one keyed by StockName
 * and one keyed by model Type, and each registration also fills the other table when
 * MapDataDictionary links the name to a type. AccessorType resolves a type through its stock name,
 * or through the type table when there is no name. The GetAccessorFor overloads then pick an
 * instantiation path depending on whether the accessor derives from DataAccessor and whether a
 * DbManager was supplied.
 */
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using System;
using System.Collections.Generic;
using System.Data.Common;
using BLToolkit.Data;
using BLToolkit.Reflection;
using Belvinix.Common;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
	public sealed class MapDictionary
	{
		/// <summary>
		/// Stock name to accessor type; filled by both Add forms and read by
		/// AccessorType(StockName).
		/// </summary>
		private static readonly Dictionary<StockName, Type> _mapDictionary = new Dictionary<StockName, Type>();
		
		/// <summary>
		/// Model type to accessor type; consulted only for types that have no stock name of their
		/// own.
		/// </summary>
		private static readonly Dictionary<Type, Type> _typeMapDictionary = new Dictionary<Type, Type>();
		
		/// <summary>
		/// Runs once before first use. An exception thrown here, such as a duplicate key in either
		/// Dictionary.Add call, leaves the class unusable for the rest of the process.
		/// </summary>
		static MapDictionary()
		{
			// Routes Calendar.GetCalendar to the calendar kept by SkiObjectsHelper.
			Calendar.GetCalendar = () => { return Helpers.SkiObjectsHelper.Calendar; };
			
			Add<SuperAccountAccessor>(StockName.SuperAccount);
			Add<MoneyAccessor>(StockName.Money);
			Add<AbonementAccessor>(StockName.Abonement);
			Add<AbonementTypeStockAccessor>(StockName.AbonementTypeStock);
			Add<CountGoodsAccessor>(StockName.Count);
			Add<FacilityAccessor>(StockName.Facility);
			Add<TicketAccessor>(StockName.Ticket);
			Add<CountTicketStockAccessor>(StockName.TicketStock);
			Add<InventoryBaseAccessor>(StockName.InventoryBase);
			// One accessor may serve several names. The type table is set through its indexer, so
			// a second name resolving to the same model type simply overwrites that entry.
			Add<InventoryBaseAccessor>(StockName.InventoryBaseActual);
			Add<CurrencyAccessor>(StockName.Currency);
			Add<AbonementTypeAccessor>(StockName.AbonementType);
			Add<TicketTypeAccessor>(StockName.TicketType);
			Add<CountGoodCategoryAccessor>(StockName.GoodType);
			Add<FacilityTypeAccessor>(StockName.FacilityType);
			Add<ProcatCategoryAccessor>(StockName.GroupNomenclature);
			Add<CashDeskAccessor>(StockName.CashDesk);
			Add<CheckpointAccessor>(StockName.Checkpoint);
			Add<ProcatServiceAccessor>(StockName.Procat);
			Add<CardAccessor>(StockName.Card);
			Add<MoneyPledgeAccessor>(StockName.MoneyPledge);
			Add<DiscountTypeAccessor>(StockName.DiscountType);
			Add<DiscountAccessor>(StockName.DiscountAccessor);
			Add<PersonalInfoAccessor>(StockName.Person);
			Add<ScheduleAccessor>(StockName.Schedule);
			Add<CalendarAccessor>(StockName.Calendar);
			Add<TimePatternAccessor>(StockName.TimePattern);
			Add<ProcatCategoryStockAccessor>(StockName.ProcatCategoryStock);
			Add<DiscountCardAccessor>(StockName.DiscountCard);
			Add<CardMediaTypeAccessor>(StockName.CardMediaType);
			Add<BonusAccessor>(StockName.Bonus);
			Add<BonusTypeAccessor>(StockName.BonusType);
			Add<BaseTariffAccessor>(StockName.TariffStock);
			Add<OrderAccessor>(StockName.Order);
			Add<StrictTicketAccessor>(StockName.StrictTicket);
			Add<PaidZoneVisitAccessor>(StockName.PaidZoneVisit);
			Add<PaidZoneTimeAccessor>(StockName.PaidZoneTime);
			Add<PaidZoneAccessor>(StockName.PaidZone);
			Add<TagAccessor>(StockName.Tag);
			Add<AccountTagAccessor>(StockName.TagAccount);
			
			Add<ResourceAccessor>(StockName.Resource);
			Add<ResourceCountAccessor>(StockName.ResourceCounter);
			Add<ResourceTimeAccessor>(StockName.ResourceTimeCountera);
			
			Add<ClientCategoryAccessor>(StockName.ClientCategory);
			Add<KursovkaAccessor>(StockName.Kursovka);
			Add<PacketAccessor>(StockName.PacketStock);
			Add<PacketTypeAccessor>(StockName.PacketTypeStock);
			Add<TimingScheduleAccessor>(StockName.TimingSchedule);
			Add<KkmAccessor>(StockName.Kkm);
			Add<LockerTypeAccessor>(StockName.LockerType);
			Add<LockerAccessor>(StockName.Locker);
			Add<SuperAccountRelationTypeAccessor>(StockName.SuperAccountRelationType);
			Add<AgreementTypeAccessor>(StockName.AgreementType);
		    Add<BookingAccountStockAccessor>(StockName.BookingAccount);
		    Add<AnonimousBookingAccountStockAccessor>(StockName.AnonymousBookingAccount);


			// These registrations come after the name-based ones. Their indexer writes to the name
			// table overwrite any earlier accessor for the same name. Their Add into the type
			// table throws if a name-based registration already filled that type.
			Add<DayType, DayTypeAccessor>();
			Add<Activity, ActivityAccessor>();
			Add<Place, PlaceAccessor>();
		    Add<PlaceReserve, PlaceReserveAccessor>();
		    Add<Insurance, InsuranceAccessor>();
		    Add<InsuranceCategory, InsuranceCategoryAccessor>();
		}
		
		/// <summary>
		/// Registers an accessor by stock name. A repeated name throws, while the derived type
		/// entry is overwritten rather than rejected.
		/// </summary>
		private static void Add<T>(StockName name) where T : ISimpleDataAccess
		{
			_mapDictionary.Add(name, typeof (T));
			Type objectType = BltObjectType(name);
			if (objectType != null)
			{
				_typeMapDictionary[objectType] = typeof (T);
			}
		}
		
		/// <summary>
		/// Registers an accessor by model type. A repeated type throws. The matching name entry,
		/// when one exists, is overwritten.
		/// </summary>
		private static void Add<T, A>() where T : Stock where A : ISimpleDataAccess
		{
			_typeMapDictionary.Add(typeof (T), typeof (A));
			StockName name = GetStockName(typeof (T));
			if (name != StockName.None)
			{
				_mapDictionary[name] = typeof (A);
			}
		}
		
		/// <summary>
		/// Returns null for an unregistered name instead of throwing.
		/// </summary>
		public static Type AccessorType(StockName stockName)
		{
			Type retval;
			_mapDictionary.TryGetValue(stockName, out retval);
			return retval;
		}
		
		/// <summary>
		/// A type with a stock name is resolved through the name table. A type without one is
		/// looked up by its ordinal type in the type table. If that lookup misses, the call falls
		/// through to AccessorType(StockName.None), which gives null unless None was registered.
		/// </summary>
		public static Type AccessorType(Type objectType)
		{
			StockName name = MapDataDictionary.GetStockName(objectType);
			Type accessorType;
			if (name == StockName.None && _typeMapDictionary.TryGetValue(MapDataDictionary.GetOrdinalType(objectType), out accessorType))
				return accessorType;
			if (objectType == null)
				throw new ArgumentNullException("objectType");
			return AccessorType(name);
		}
		
		public static Type BltObjectType(StockName type)
		{
			return MapDataDictionary.BltObjectType(type);
		}
		
		public static StockName GetStockName(Type objectType)
		{
			return MapDataDictionary.GetStockName(objectType);
		}
		
		public static StockName GetStockName<TStock>() where TStock : AccountStock
		{
			return MapDataDictionary.GetStockName<TStock>();
		}
		
		/// <summary>
		/// Returns null when no accessor is registered for the type.
		/// </summary>
		public static ISimpleDataAccess GetAccessorFor(Type type, DbManager db)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			Type accessType = AccessorType(type);
			return CreateISimpleDataAccessObject(accessType, db);
		}

		/// <summary>
		/// Shared by the Type and StockName overloads. A null accessor type yields null instead of
		/// an exception.
		/// </summary>
		private static ISimpleDataAccess CreateISimpleDataAccessObject(Type accessType, DbManager db)
		{
			if (accessType == null)
			{
				return null;
			}
			// DataAccessor-derived accessors are built through BLToolkit rather than Activator,
			// binding to db when one is given.
			if (TypeHelper.IsSameOrParent(typeof (DataAccessor), accessType))
			{
				if (db != null)
				{
                    return (ISimpleDataAccess)DataAccessor.CreateInstance(accessType, db);
                }
				return (ISimpleDataAccess)TypeAccessor.CreateInstance(accessType);
			}
			// The as-cast yields null if the registered class does not implement
			// ISimpleDataAccess.
			return Activator.CreateInstance(accessType) as ISimpleDataAccess;
		}

		/// <summary>
		/// Generic counterpart that returns IDataAccess&lt;T&gt;. Its direct casts throw
		/// InvalidCastException when the registered accessor does not implement
		/// IDataAccess&lt;T&gt;, where the non-generic path returns null instead.
		/// </summary>
		public static IDataAccess<T> GetAccessorFor<T>(DbManager db)
		{
			Type accessType = AccessorType(typeof(T));
			if (accessType == null)
			{
				return null;
			}
			if (TypeHelper.IsSameOrParent(typeof(DataAccessor), accessType) && db != null)
			{
				return (IDataAccess<T>)DataAccessor.CreateInstance(accessType, db);
			}
			if (!TypeHelper.IsSameOrParent(typeof(DataAccessor), accessType))
			{
				return (IDataAccess<T>)Activator.CreateInstance(accessType);
			}
			// Reached only for a DataAccessor subtype with a null db. Unlike
			// CreateISimpleDataAccessObject, it uses DataAccessor.CreateInstance instead of
			// TypeAccessor.
			return (IDataAccess<T>)DataAccessor.CreateInstance(accessType);
		}

		public static ISimpleDataAccess GetAccessorFor(Type type)
		{
			return GetAccessorFor(type, null);
		}
		
		public static ISimpleDataAccess GetAccessorFor(StockName stockName)
		{
			return GetAccessorFor(stockName, null);
		}
		
		public static ISimpleDataAccess GetAccessorFor(StockName stockName, DbManager db)
		{
			Type accessType = AccessorType(stockName);
			return CreateISimpleDataAccessObject(accessType, db);
		}
		
		/// <summary>
		/// Creates an empty model object of the type that MapDataDictionary links to the name.
		/// </summary>
		public static Stock CreateInstance(StockName goodType)
		{
			return Stock.CreateInstance(BltObjectType(goodType));
		}
	}
}
