using System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Packets;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Contract for time-limited stocks: Start and End are set by TryActivate and restored by
    /// UndoActivate.
    /// </summary>
    public interface ITimeable
    {
        [PrimaryKey]
        int Id { get; set; }
        bool IsTimePatternApplied { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }

        /// <summary>
        /// Первый запуск таймера и покупки (не запуск сеанса, а именно процедура время до активации/начала)
        /// </summary>
        void TryActivate();

        /// <summary>
        /// Установка таймера по введённым параметрам (не запуск сеанса, а именно процедура время до активации/начала)
        /// </summary>
        /// <param name="isSell"></param>
        /// <param name="now"></param>
        void TryActivate(bool isSell, DateTime now);
        /// <summary>
        /// Отмена таймера
        /// </summary>
        void UndoActivate();

        /// <summary>
        /// Временной шаблон
        /// </summary>
        TimePattern TimePattern { get; }

        /// <summary>
        /// График работы
        /// </summary>
        [Relation("TargetId", Destination = typeof(TimingSchedule))]
        StockList<TimingSchedule> Schedule { get; }

        /// <summary>
        /// Резервирование тайминга
        /// </summary>
        [Relation("AccountStockId", Destination = typeof(TimableHold))]
        StockList<TimableHold> Holds { get; }

        /// <summary>
        /// Работа по графику
        /// </summary>
        bool WithSchedule { get; }
    }
}
