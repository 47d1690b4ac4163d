using System.Collections.Generic;
using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Правила для определения необходимого порядка и количества товаров. Соответствует тогда и только тогда когда все дочерние эл-ты соответствуют своим внутренним правилам.
    /// </summary>
    public class RuleAll : RuleGroupingBase
    {
        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        public RuleAll()
        {
        }

        /// <summary>
        /// Конструктор для десериализации
        /// </summary>
        /// <param name="child">Дети</param>
        public RuleAll(params RuleBase[] child) : base(child)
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
            // An empty group succeeds and takes nothing.
            if (RulesInternal.Count == 0) { return true; }
            // One child is returned directly, and its own rollback applies.
            if (RulesInternal.Count == 1) { return RulesInternal[0].IsSaticfed(receipt); }
            var usingsSnapshot = GetUsingsSnapshotHelper(receipt);
            var result = true;
            foreach (var rule in RulesInternal)
            {
                // Children are tried in order, each one on the products the earlier ones left
                // free.
                result&=rule.IsSaticfed(receipt);
                if (!result) { break; }
            }
            // If any child fails, products taken by the earlier children that succeeded are
            // released.
            if (!result) { ApplyUsingsSnapshotHelper(receipt, usingsSnapshot); }
            return result;
        }
    }
}
