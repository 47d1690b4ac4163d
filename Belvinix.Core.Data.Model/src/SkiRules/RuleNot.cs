using System;
using System.Collections.Generic;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Отрицательная операция
    /// </summary>
    public class RuleNot : SelectionOperationUnary
    {
        /// <inheritdoc />
        public override bool IsSaticfed(List<ProcessingData> receipt)
        {
            var usingsSnapshot = GetUsingsSnapshotHelper(receipt);
            // Throws NullReferenceException if no target is set.
            var result = Target.IsSaticfed(receipt);
            // When the target matches, the products it marked are released, because a successful
            // negation consumes nothing; on failure the target has already left usage unchanged.
            if (result) { ApplyUsingsSnapshotHelper(receipt, usingsSnapshot); }
            return !result;
        }

        /// <summary>
        /// Объем/количество эл-тов под этим правилом. Для отрицания объем не определяется.
        /// </summary>
        /// <exception cref="NotSupportedException">Объем для отрицания не поддерживается.</exception>
        public override int Volume()
        {
            // Any grouping or count that includes a negation fails when asked for its volume.
            throw new NotSupportedException();
        }
    }
}
