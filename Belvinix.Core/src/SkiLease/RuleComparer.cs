using Belvinix.Core.Data.Model.SkiRules;
using System;
using System.Collections.Generic;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Предоставляет методы для сравнения правил
    /// </summary>
    public class RuleComparer : IComparer<RuleBase>
    {
        #region IComparer<RuleBase> Members

        /// <summary>
        /// Sorting with this comparer puts higher Rank first, then larger Volume() first among
        /// equal ranks; two rules with equal rank and volume compare as 0, so their relative order
        /// depends on the sort used.
        /// </summary>
        public int Compare(RuleBase x, RuleBase y)
        {
            // Сравнение будет производиться по следующему принципу: сначала проверяется разряд правила; 
            // чем больше разряд, тем раньше оно должно быть применено.

            if (null == x)
                throw new ArgumentNullException("x");
            if (null == y)
                throw new ArgumentNullException("y");

            int rank1, rank2;
            int order1, order2;
            rank1 = x.Rank;
            rank2 = y.Rank;

            if (rank1 > rank2)
                return -1; // x расположено выше (по условию сортировки) y
            if (rank1 < rank2)
                return 1; // x расположено ниже y

            // Если правила имеет одинаковый разряд, то рассматриваем объем этой правила; 
            // чем она "шире", тем должна быть раньше обработана, так как содержит более общие случаи.

            order1 = x.Volume();
            // Volume() is called for both rules only when ranks are equal, since unequal ranks
            // have already returned.
            order2 = y.Volume();

            // This check always holds here because both unequal cases returned above; the else
            // branch is never reached.
            if (rank1 == rank2)
            {
                if (order1 > order2)
                    return -1;
                if (order1 < order2)
                    return 1;
                return 0;
            }
            else
                return 0;
        }

        #endregion
    }
}
