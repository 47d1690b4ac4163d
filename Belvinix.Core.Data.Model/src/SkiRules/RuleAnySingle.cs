/*
 * Leaf rule that accepts every product without inspecting it, so through its base it claims the
 * first unused receipt item and fails only when none is left.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.SkiRules
{
    /// <summary>
    /// Соответствие любому товару
    /// </summary>
    [Caption("Любой")]
    public class RuleAnySingle : SelectionSingleElement
    {
        /// <inheritdoc />
        protected override bool IsElementFits(IProduct product)
        {
            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return "Любой товар/услуга";
        }
    }
}
