using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Выбор по одному эл-ту
    /// </summary>
    public abstract class SelectionByElement : RuleBase
    {
        /// <summary>
        /// Прекращать ли обработку после первого вхождения
        /// </summary>
        protected abstract bool EndAfterFirstFit { get; }

        /// <summary>
        /// Проверка соответсвияэлемента определенному условию
        /// </summary>
        /// <param name="product">Элемент</param>
        /// <returns>соответствие</returns>
        protected abstract bool IsElementFits(IProduct product);

        /// <summary>
        /// Проверка на соответствие правилу.
        /// <para>Вызывается после того как правило было заполнено данными для обработки</para>
        /// <para>Метод должен помечать IsUsed для всех товаров которые были потрачены в ходе определения соответствия</para>
        /// </summary>
        /// <param name="receipt">Данные-контекст</param>
        /// <returns>Определение соответствия</returns>
        public sealed override bool IsSaticfed(List<ProcessingData> receipt)
        {
            var result = 0;
            foreach (var element in receipt)
            {
                // Products already taken by an earlier rule are skipped, so one product never
                // counts for two rules.
                if (element.IsUsed || !IsElementFits(element.Product)) { continue; }
                result++;
                element.IsUsed = true;
                // Single-element rules stop at the first match and take one product; otherwise
                // every free matching product is taken.
                if (EndAfterFirstFit) { return true; }
            }
            // Success means at least one product was found, and any found products stay marked as
            // used.
            return result > 0;
        }

        /// <summary>
        /// Явные дети, данный класс возвращает всегда пустое <see cref="Enumerable.Empty{TResult}"/> множество
        /// </summary>
        public override IEnumerable<RuleBase> Children
        {
            // Leaves have no children, so serialization writes an empty Children list.
            get { yield break; }
        }

        /// <summary>
        /// Добавить правило. Всегда выдает исключение так как данный списки не может содержать сложных правил.
        /// </summary>
        /// <exception cref="NotSupportedException">Добавление к выбранному правилу не поддерживается.</exception>
        /// <param name="child">добавляемый эл-т</param>
        public override void AddChild(RuleBase child)
        {
            // Leaves cannot hold children, and this is also what makes XML with children under a
            // leaf fail to load.
            throw new NotSupportedException();
        }
    }
}
