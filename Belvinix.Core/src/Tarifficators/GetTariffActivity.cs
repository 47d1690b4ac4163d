using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;

namespace Belvinix.Core.Tarifficators
{
    public class GetTariffActivity
    {
        /// <summary>
        /// Получает тариф на товар. Используется в процессе оформления заказа для получения цены.
        /// </summary>
        /// <param name="good">Товар, для которого выполняется процедура продажи</param>
        /// <param name="payMean">Способ оплаты</param>
        /// <param name="operationTime">Дата-время, на которую считается цена товара</param>
        /// <param name="client">Клиент, для которого выполняется процедура продажи или null, если процедура - обезличенная продажа.</param>
        /// <param name="priceContext">Контекст расчёта цены со значениями, использованными для расчёта</param>
        /// <param name="priceStack">"Стек" с ценой и другой информации о расчете</param>
        public static void CalculateAndValidateTariff(Category good, PayMean payMean, System.DateTime operationTime, SuperAccount client, out PriceContext priceContext, out PriceStack priceStack)
        {
            // Prices a single item at one instant: start, end and calculation time are all opTime,
            // and a default time means now.
            var opTime = operationTime;
            if (opTime == default(System.DateTime))
                opTime = DateTimeExtensions.Now;

            // Выберем тариф на позицию
            PriceContext pc = PriceManager.Instance.InitPriceContext(good, payMean, null, 1, opTime, opTime, opTime, client, PriceManager.ShouldUseTimeStops(good));
            try
            {
                priceStack = PriceManager.Instance.Calculate(pc);
                // A tariff that exists but denies sale raises NotAllowedByTariffException, which
                // is distinct from a missing tariff.
                if (!priceStack.Allow)
                {
                    throw new NotAllowedByTariffException(
                        string.Format(Resources.DenaidByTariff_Format, good.Name, payMean.Name), MessageHelper.DeniedByTariff(good, payMean));
                }
                priceContext = pc;
            }
            catch (PriceManagerException)
            {
                throw new TariffNotExistException(
                    string.Format(Resources.NoTariff_Format, good.Name, payMean.Name), MessageHelper.NoTariff(good, payMean));
            }
        }
    }
}
