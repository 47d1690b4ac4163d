using System;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Данные для проверки на соответствие условию. Данный объект используется правилами
    /// </summary>
    public class ProcessingData : ICloneable
    {
        /// <summary>
        /// Ссылка на товар из корзины
        /// </summary>
        public IProduct Product { get; set; }

        /// <summary>
        /// Определение, что данный товар уже закрыт правилом. После закрытия он не может быть использован в следующих проверках
        /// </summary>
        public bool IsUsed { get; set; }

        /// <summary>
        /// Создать копию
        /// </summary>
        /// <returns>Вернуть копию (поверхностная копия)</returns>
        public ProcessingData Clone()
        {
            // Product is shared between the copy and the original; only the IsUsed flag is
            // independent.
            return new ProcessingData {IsUsed = IsUsed, Product = Product};
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Throws if Product is null.
            return string.Format("{0} {1}", IsUsed ? "*" : " ", Product.GetType().Name);
        }
    }
}
