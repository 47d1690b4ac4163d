namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Выбор по одному эл-ту
    /// </summary>
    public abstract class SelectionSingleElement : SelectionByElement
    {
        /// <inheritdoc />
        protected sealed override bool EndAfterFirstFit
        {
            // Sealed to true, so these rules always take exactly one matching product.
            get { return true; }
        }

        /// <summary>
        /// Выдает значение 1 так как данный клас предполагает выбор 1 товара
        /// </summary>
        /// <returns>1</returns>
        public override int Volume()
        {
            // Volume 1 matches the single product taken when IsSaticfed succeeds.
            return 1;
        }
    }
}
