using System.Collections.Generic;
using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Правила для определения необходимого порядка и количества товаров. Соответствует тогда и только тогда когда хотя бы один дочерний эл-т соответствует своим внутренним правилам.
    /// </summary>
    public class RuleAny : RuleGroupingBase
    {
        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        public RuleAny()
        {
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        /// <param name="child">Дети</param>
        public RuleAny(params RuleBase[] child) : base(child)
        {
        }

        /// <summary>
        /// Проверка на соответствие правилу.
        /// <para>Вызывается после того как правило было заполнено данными для обработки</para>
        /// <para>Метод должен помечать IsUsed для всех товаров которые были потрачены в ходе определения соответствия</para>
        /// </summary>
        /// <param name="receipt">Данные-контекст</param>
        /// <returns>Определение соответствия</returns>
        public override bool IsSaticfed(List<ProcessingData> receipt)
        {
            // An empty group does not match, since no child can match.
            if (RulesInternal.Count == 0) { return false; }
            if (RulesInternal.Count == 1) { return RulesInternal[0].IsSaticfed(receipt); }
            var usingsSnapshot = GetUsingsSnapshotHelper(receipt);
            var result = false;
            foreach (var rule in RulesInternal)
            {
                // The first child that matches wins and later children are not tried, so child
                // order sets priority.
                result |= rule.IsSaticfed(receipt);
                if (result) { break; }
            }
            // A failing child is expected to roll back its own usage; the snapshot is restored
            // again here as a safeguard for all of them.
            if (!result) { ApplyUsingsSnapshotHelper(receipt, usingsSnapshot); }
            return result;
        }
    }
}
