using System;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Интерфейс ограничителя на сумму проходов/ дату ограничения проходов
    /// </summary>
    public interface IPassLimit
    {
        /// <summary>
        /// Линейный ограничитель на тип препятствия (дата, проходы/день)
        /// </summary>
        IPassLimitPattern PassLimitPattern { get; set; }

        /// <summary>
        /// Проходы
        /// </summary>
        int PassesDone { get; set; }
        /// <summary>
        /// Время на которое абонемент не действует по проходам (время спрос после прохода по билету)
        /// Это поле не трогаем - в билетах и абонементах оно по разному считается
        /// </summary>
        DateTime? TillDate { get; set; }
    }
}
