/*
 * Checks, before a service is sold, that the tariff for a category and payment means allows one of
 * the given booking pay methods. When it does not, throws with a readable list of the allowed
 * methods.
 */
using System;
using System.Linq;
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using BLToolkit.DataAccess;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Методы для тарифицирования
    /// </summary>
    public static class TariffController
    {
        /// <summary>
        /// Проверяет может ли оказаться данная услуга при оплате данным платежным средством 
        /// </summary>
        /// <param name="good">Услуга</param>
        /// <param name="payMean">Платежное средство</param>
        /// <param name="getPayMethodDisplayMessage">Метод отображения сообщения в форме, когда оплата услуги не возможна данным платежным средством</param>
        /// <param name="allowedMethods">Методы оплаты услуги при которых проверка считается успешной</param>
        public static void Validate(Category good, PayMean payMean, Func<string> getPayMethodDisplayMessage, params BookingPayMethod[] allowedMethods)
        {
            // With no methods given, the check passes without looking up any tariff, so even a
            // missing tariff is not reported.
            if (allowedMethods == null || allowedMethods.Length == 0)
                return;

            BaseTariff tariff = DataAccessor<Data.Model.Tariffs.BaseTariff, BaseTariffAccessor>.CreateInstance().Select(good, payMean);
            // A missing tariff has its own exception type, separate from a tariff whose pay method
            // is not allowed.
            if  (tariff == null)
                throw new TariffNotExistException(string.Format(Resources.NoTariff_Format, good, payMean),
                                                  MessageHelper.NoTariff(good, payMean));
            if (!allowedMethods.Contains(tariff.PayByBooking))
            {
                // Without a callback, the display message falls back to the generic denial for
                // this category and payment means.
                if (getPayMethodDisplayMessage == null)
                    getPayMethodDisplayMessage = () => MessageHelper.DeniedByTariff(good, payMean);
                int length = allowedMethods.Length;
                StringBuilder sb = new StringBuilder(length * 16);
                string allAllowed = null;
                // Joins the localized names with a comma and a space; for example, two methods
                // give "A, B" with no trailing separator.
                for (int i = 0; i < length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                        sb.Append(' ');
                    }
                    sb.Append(LocalizedEnumConverter.EnumToString(allowedMethods[i]));
                }
                allAllowed = sb.ToString();
                // The exception carries a detailed text naming the tariff's actual method and the
                // allowed list, plus the message shown in the form.
                throw new NotAllowedByTariffException(
                   string.Format(Resources.TariffController_Validate_WrongTariffPayMethod, good.Name, payMean.Name, 
                        LocalizedEnumConverter.EnumToString(tariff.PayByBooking), allAllowed),
                    getPayMethodDisplayMessage());
            }
        }
    }
}
