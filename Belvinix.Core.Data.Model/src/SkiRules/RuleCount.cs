using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Определенное количество элементов под эти правилом
    /// </summary>
    public class RuleCount : SelectionOperationUnary
    {
        /// <summary>
        /// Количество вхождений от
        /// </summary>
        public int AmountFrom { get; set; }

        /// <summary>
        /// Количество вхождений по
        /// </summary>
        public int AmountTo { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="amountFrom">От</param>
        /// <param name="amountTo">По</param>
        /// <param name="target">цель</param>
        public RuleCount(int amountFrom, int amountTo, RuleBase target)
            : base(target)
        {
            // Negative bounds are clamped: (-2, -5) becomes 0..0, and (3, 1) becomes 3..3.
            if (amountFrom < 0) { amountFrom = 0; }
            if (amountTo < amountFrom) { amountTo = amountFrom; }
            AmountFrom = amountFrom;
            AmountTo = amountTo;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="amountFrom">От</param>
        /// <param name="amountTo">По</param>
        public RuleCount(int amountFrom, int amountTo)
            : this(amountFrom, amountTo, null)
        {
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        public RuleCount()
        {
        }

        /// <inheritdoc />
        public override bool IsSaticfed(List<ProcessingData> receipt)
        {
            // With an upper bound of 0 the rule always succeeds and takes nothing, even with no
            // target.
            if (AmountTo == 0) { return true; }
            if (AmountFrom == 0 && AmountTo == 1)
            {
                // Optional single: whatever the target takes stays used, and the rule succeeds
                // either way.
                Target.IsSaticfed(receipt);
                return true; //не считаем успешным иначе не оставит использованным
            }
            // Both sides test AmountTo, so every rule with AmountTo of 1 goes here, whatever
            // AmountFrom is.
            if (AmountTo == 1 && AmountTo == 1) { return Target.IsSaticfed(receipt); }
            var usingsSnapshot = GetUsingsSnapshotHelper(receipt);
            var currentUsage = 0;
            // The target is applied up to AmountTo times, each time over the products still free;
            // for 2..4 with three matching items the loop stops after 3 matches.
            for (; currentUsage < AmountTo; currentUsage++)
            {
                if (!Target.IsSaticfed(receipt)) { break; }
            }
            if (currentUsage < AmountFrom) //нам не хватает
            {
                // Fewer than AmountFrom matches releases everything this loop took, so a failed
                // count leaves the receipt as it was.
                ApplyUsingsSnapshotHelper(receipt, usingsSnapshot);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Объем/количество эл-тов под этим правилом. Отрицательный результат если не определено.
        /// </summary>
        /// <returns>Объем цели, умноженный на <see cref="AmountTo"/></returns>
        public override int Volume()
        {
            // A missing target counts as volume 1; a RuleNot target makes this throw.
            var volumeOne = Target == null ? 1 : Target.Volume();
            // A target volume of 0 is treated as 1, so the result is AmountTo rather than 0.
            return volumeOne == 0 ? AmountTo : AmountTo * volumeOne;
        }
    }
}
