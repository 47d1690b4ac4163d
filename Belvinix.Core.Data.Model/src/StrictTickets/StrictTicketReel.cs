using System;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.StrictTickets
{
    /// <summary>
    /// Бобина (пачка) бланков строгой отчётности: серия Set, номера Start, Start + Step, ... (Count штук);
    /// Position - номер следующего бланка
    /// </summary>
    [TableName("StrictTicketReel")]
    [MapField("StrictTicketReelId", "Id")]
    public abstract class StrictTicketReel : Stock
    {
        public abstract string Set { get; set; }

        public abstract int Start { get; set; }

        /// <summary>Шаг номеров (отрицательный - бобина идёт по убыванию)</summary>
        public abstract int Step { get; set; }

        public abstract int Count { get; set; }

        /// <summary>Номер следующего бланка</summary>
        public abstract int Position { get; set; }

        /// <summary>Кассир, за которым бобина</summary>
        [Nullable]
        public abstract int? UserId { get; set; }

        private AAASecurity.User _owner;

        /// <summary>Кассир, за которым бобина (его Id - UserId)</summary>
        [MapIgnore]
        public AAASecurity.User Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                UserId = value == null ? (int?)null : value.Id;
            }
        }

        /// <summary>Номер последнего бланка</summary>
        [MapIgnore]
        public int End
        {
            get { return Start + Step * (Count - 1); }
        }

        /// <summary>Сколько бланков осталось</summary>
        [MapIgnore]
        public int Left
        {
            get
            {
                var left = (End - Position) / Step + 1;
                return left > 0 ? left : 0;
            }
        }

        /// <summary>Выдаёт номер следующего бланка и переходит к следующему</summary>
        public int GetNext()
        {
            if (Left == 0)
                throw new InvalidOperationException(string.Format("Бобина {0} закончилась", Set));
            var number = Position;
            Position += Step;
            return number;
        }

        /// <summary>
        /// Учитывает испорченный бланк: при увеличении счётчика бобина теряет номер (следующий бланк сдвигается на шаг),
        /// при уменьшении - возвращает. Возвращает, нужно ли сдвинуть номера уже выданных бланков в базе.
        /// </summary>
        public bool ProcessDefect(DefectReason reason, StrictTicket ticket)
        {
            if (reason.Action == CounterAction.Leave)
                return false;
            if (ticket.TicketSet != Set)
                throw new InvalidOperationException(string.Format("Неизвестная бобина: {0} {1}", ticket.TicketSet, ticket.TicketNumber));
            Position += reason.Action == CounterAction.Subtract ? Step : -Step;
            return true;
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.StrictTicketReel_GetAuditEntityName;
        }
    }
}
