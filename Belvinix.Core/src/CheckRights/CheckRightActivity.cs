/*
 * Resolves the destination stock for a move from a source stock. A supplied destination is used as
 * is. Otherwise the destination owner is searched for a stock with the source's primary property.
 * If none exists, CheckDest refuses the move; any other parameter value creates an active clone of
 * the source in the destination owner.
 */
namespace Belvinix.Core.CheckRights
{
    using Belvinix.Common.Misc;
    using Belvinix.Common.Misc.JetBrains.Annotations;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Seller;

    public class CheckRightActivity
    {
        public static AccountStock CheckRight(AccountStock sourceStock, [CanBeNull] AccountStock destStock, 
            ParentStockBase destSa, CheckRightParam checkDest)
        {
            if (destStock == null)
            {
                destStock = destSa.FindAccountStockWithSamePrimaryProperty(sourceStock);
            }

            if (destStock == null)
            {
                if (checkDest == CheckRightParam.CheckDest)
                {
                    throw new RightNotExistException(string.Format("Проверка прав завершена с ошибкой. " +
                                                                  "Параметр проверки:'{0}', тип стока '{1}' ",
                        checkDest, sourceStock.GetType().Name));
                }

                destStock = sourceStock.Clone(sourceStock.GetType(), destSa);
                destStock.IsActive = true;

                return destStock;
            }
            // Only a stock that already existed has its categories checked against the source; a
            // fresh clone is returned before this point.
            AccountStockHelper.AssertCategories(sourceStock, destStock);

            return destStock;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the resolved stock is not a TStock. The default
        /// Decent is not CheckDest, so it allows cloning.
        /// </summary>
        public static TStock CheckRight<TStock>(AccountStock source, [CanBeNull] AccountStock dest, 
            ParentStockBase destSa, CheckRightParam checkDest = CheckRightParam.Decent) where TStock : AccountStock
        {
            return (TStock)CheckRight(source, dest, destSa, checkDest);
        }
    }
}
