/*
 * Maps records of spoiled strict-reporting ticket forms, each holding a reason, the card codes,
 * and the ticket's set and number. It also maps the catalogue of reasons, where each reason sets
 * the counter action and whether a reprint is needed.
 */
using System;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.StrictTickets
{
    /// <summary>
    /// Испорченный бланк строгой отчётности
    /// </summary>
    [TableName("Defect")]
    [MapField("DefectId", "Id")]
    [MapField("DefectReasonId", "Reason.Id")]
    public abstract class Defect : Stock
    {
        public static Defect CreateInstance()
        {
            // The class is abstract, so instances come from TypeAccessor, which supplies the
            // property implementations.
            return TypeAccessor<Defect>.CreateInstance();
        }

        public abstract DefectReason Reason { get; set; }
        public abstract string CardCode { get; set; }
        /// <summary>
        /// NewCardCode and UserId may be null; the other fields are required.
        /// </summary>
        [Nullable] public abstract string NewCardCode { get; set; }
        public abstract string TicketSet { get; set; }
        public abstract int TicketNumber { get; set; }
        public abstract DateTime Time { get; set; }
        [Nullable] public abstract int? UserId { get; set; }
    }

    /// <summary>
    /// Причина порчи бланка: что делать со счётчиком бобины и нужна ли перепечатка
    /// </summary>
    [TableName("DefectReason")]
    [MapField("DefectReasonId", "Id")]
    public abstract class DefectReason : Stock, INamedEntity
    {
        public abstract string Name { get; set; }
        public abstract CounterAction Action { get; set; }
        public abstract bool Reprint { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
