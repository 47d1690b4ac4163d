using System;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Округление сумм по тарифу
    /// </summary>
    public static class PriceCalculator
    {
        /// <summary>
        /// Округляет сумму до round знаков после запятой (отрицательное round - до десятков, сотен...),
        /// половину - от нуля.
        /// </summary>
        public static decimal Round(decimal value, int round)
        {
            if (round >= 0)
                return Math.Round(value, Math.Min(round, 28), MidpointRounding.AwayFromZero);
            var factor = (decimal)Math.Pow(10, -round);
            return Math.Round(value / factor, MidpointRounding.AwayFromZero) * factor;
        }
    }
}
