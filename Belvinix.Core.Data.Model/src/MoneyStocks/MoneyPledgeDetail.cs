using System;
using System.Linq;

using BLToolkit.Mapping;

using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;
using Belvinix.Core.Data.Model.Properties;
using System.Xml.Serialization;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>
    /// Детализированный залог в валюте.
    /// </summary>
    [MapField ( "MoneyPledgeDetailId", "Id" )]
    [MapField ( "OwnerId", "Owner.Id" )]
    [MapField ( "TakeTime", "GiveOutTime" )]
    [MapField ( "TargetAccountStockId", "Target.Id" )]
    public abstract class MoneyPledgeDetail : DetailStock<MoneyPledge, MoneyPledgeDetail>
    {
        /// <summary>
        /// Сумма.
        /// </summary>
        public abstract decimal Amount { get; set; }

        /// <summary>
        /// Дата выдачи денег по счету (учетная).
        /// </summary>
        public abstract DateTime GiveOutTime { get; set; }

        /// <summary>
        /// Дата возврата денег от указанной цели (учетная).
        /// </summary>
        public abstract DateTime? ReturnTime { get; set; }

        /// <summary>
        /// Цель - дебитный AccountStock - указанная цель выдачи/возврата денег в валюте.
        /// </summary>
        public abstract AccountStock Target { get; set; }

        /// <summary>
        /// Признак закрытия.
        /// Свойство рассчитанное. True, если поле ReturnTime не null.
        /// </summary>
        [MapIgnore]
        public bool IsReturned
        {
            // A detail is returned exactly when ReturnTime has a value.
            get { return ReturnTime.HasValue; }
        }

        /// <summary>
        /// Идентификатор цели; 0, если цель не задана.
        /// </summary>
        [MapIgnore]
        public int TargetAccountStockId
        {
            // When Target is null the id is 0, which lets the filters in MoneyPledge run without a
            // null check.
            get { return ( Target == null ) ? 0 : Target.Id; }
        }

        /// <summary>
        /// Найти целевой объект для данной детализации.
        /// Если целевой объект не найден - возвращается null.
        /// </summary>
        public AccountStock StoredTarget
        {
            get
            {
                // A detail with no target has no stored target, so null is returned.
                if ( Target == null )
                    return null;
                if ( Target.LoadState == StockLoadState.Full )
                    return Target;

                // A partly loaded target is looked up again by id among the owner's owner's
                // account stocks. The result is null if it is not there.
                return Owner.Owner.AccountStocks.Where ( a => a.Id == TargetAccountStockId )
                                        .Select ( a => a )
                                        .FirstOrDefault ( );
            }
        }

        /// <summary>
        /// Получить максимально полное имя по часто используемым заполняемым полям.
        /// </summary>
        [MapIgnore]
        public string StoredTargetName
        {
            get
            {
                AccountStock ch = StoredTarget;
                // When the target cannot be found, its id is used as the name.
                if ( ch == null )
                    return TargetAccountStockId.ToString ( );
                var name = ch.Name;
                if ( string.IsNullOrEmpty ( name ) && ch != null )
                    name = ( ( ICategory ) ch ).StockCategory.Name;
                return string.IsNullOrEmpty ( name ) ? ch.GetType ( ).Name : name;
            }
        }
    }
}
