/*
 * Defines a paid zone category and two account stocks tied to it. PaidZoneTime is tagged with the
 * zone's second tag, and PaidZoneVisit with its first tag. Both constructors install a fresh
 * PaidZone category and then accept changes. A time stock blocks client deletion only through
 * visits to the same zone, while a visit blocks as long as its amount is positive. PaidZone clamps
 * negative expected-minute values to zero and offers TimeSpan views over them.
 */
using System;
using System.Linq;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.PaidZones
{
    public abstract class PaidZoneTime : AccountStock, IAccountTag, ITag
    {
        protected PaidZoneTime()
        {
            StockCategory = TypeAccessor<PaidZone>.CreateInstance();
            AcceptChanges();
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                // Prefixes the zone name with a resource string.
                return Properties.Resources.PaidZoneTime_Name + StockCategory.Name;
            }
            set
            {}
        }

        /// <summary>Метка зоны для учёта времени</summary>
        public Tag Tag
        {
            get
            {
                // The cast throws if the category is not a PaidZone.
                return ((PaidZone)StockCategory).Tag2;
            }
            set
            { }
        }

        /// <summary>Запрещает удаление клиента, если его запрещает посещение той же зоны</summary>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // Only visits whose category Id equals this zone's Id are checked. For example, a zone
            // 7 visit with Amount 1 blocks the zone 7 time stock, visits to other zones are
            // ignored, and an owner with no visits gives false.
            return Owner.AccountStocks
                .OfType<PaidZoneVisit>()
                .Any(visit => visit.StockCategory.Id == StockCategory.Id && visit.BlocksClientDelete(isTotalDelete, when));
        }
    }

    public abstract class PaidZoneVisit :  AccountStock, IAccountTag, ITag
    {
        /// <summary>Время входа в зону</summary>
        [Parameter(2000, 1, 1)]
        [MapField("LastUse")]
        public abstract DateTime EnterTime { get; set; }

        /// <summary>Ожидаемое время выхода из зоны</summary>
        public abstract DateTime? ExpectedExitTime { get; set; }

        protected PaidZoneVisit()
        {
            StockCategory = TypeAccessor<PaidZone>.CreateInstance();
            AcceptChanges();
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                return StockCategory.Name;
            }
            set
            { }
        }

        /// <summary>Метка зоны для посещения</summary>
        public Tag Tag
        {
            get
            {
                return ((PaidZone)StockCategory).Tag;
            }
            set
            { }
        }

        /// <summary>Запрещает удаление клиента, пока остаются посещения</summary>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // The delete mode and time are ignored, so any positive amount blocks and zero or
            // negative does not.
            return Amount > 0;
        }
    }

    /// <summary>
    /// The TagId and Tag2Id columns are mapped onto the Ids of the two tag objects.
    /// </summary>
    [Uploadable]
    [MapField("TagId", "Tag.Id")]
    [MapField("Tag2Id", "Tag2.Id")]
    public abstract class PaidZone : Category, ITag
    {
        /// <summary>
        /// These strings must equal the property names, because OnPropertyChanged compares against
        /// them.
        /// </summary>
        public static readonly string PropNameExpectedTimeInZoneMinutes = "ExpectedTimeInZoneMinutes";
        public static readonly string PropNameExpectedExitMinutes = "ExpectedExitMinutes";

        #region Properties
        /// <summary>Ожидаемое время в зоне в минутах</summary>
        [MapField("TimeDelay")]
        public abstract float ExpectedTimeInZoneMinutes { get; set; }

        /// <summary>Ожидаемое время до выхода из зоны в минутах</summary>
        public abstract float ExpectedExitMinutes { get; set; }

        /// <summary>Политика действий при отказе в транзакции</summary>
        [Parameter(MoneyNotEnoughPolitics.StockOverdraft)]
        public abstract MoneyNotEnoughPolitics MoneyPolitics { get; set; }

        /// <summary>Максимально доступное число билетов</summary>
        [MapField("MaxTimes")]
        public abstract int ClientCapacity { get; set; }

        /// <summary>Метка зоны</summary>
        public abstract Tag Tag { get; set; }

        /// <summary>Вторая метка зоны</summary>
        public abstract Tag Tag2 { get; set; }
        #endregion

        #region Computed
        /// <summary>Ожидаемое время в зоне</summary>
        [MapIgnore] 
        public TimeSpan ExpectedTimeInZone 
        {
            get { return TimeSpan.FromMinutes(ExpectedTimeInZoneMinutes); }
            // Minutes are kept as a float, so fractional values survive; for example, 90 seconds
            // is stored as 1.5.
            set { ExpectedTimeInZoneMinutes = (float)value.TotalMinutes; }
        }

        /// <summary>Ожидаемый выход из зоны</summary>
        [Parameter(false)]
        [MapIgnore] 
        public TimeSpan ExpectedExit 
        {
            get { return TimeSpan.FromMinutes(ExpectedExitMinutes); }
            // The same float-minute conversion is used for the expected exit.
            set { ExpectedExitMinutes = (float)value.TotalMinutes; }
        }
        #endregion

        /// <summary>Проверяет валидность данных</summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            // Отрицательное время в зоне заменяем на 0 минут
            if (propertyName == PropNameExpectedTimeInZoneMinutes && ExpectedTimeInZoneMinutes < 0) 
                ExpectedTimeInZoneMinutes = 0;

            // то же для времени "выхода" из зоны
            if (propertyName == PropNameExpectedExitMinutes && ExpectedExitMinutes < 0) 
                ExpectedExitMinutes = 0;

            // The base handler runs after the clamp, so it sees the corrected value.
            base.OnPropertyChanged(propertyName);
        }
    }
}
