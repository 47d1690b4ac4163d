/*
 * Fills a bonus context's tariffs for its good: the accrual tariff is selected by bonus type and
 * the payment tariff by currency, and with no bonus type both become new tariffs with Allow off.
 * Good, Bonus and Currency must be set before the call.
 */
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	internal class BonusControllerHelper
	{
		internal static BaseTariff CreateDeniedTariff(Stock good)
		{
			BaseTariff res = Stock.CreateInstance<BaseTariff>(); 
			res.Good = good;
			res.Extension.Allow = false;
			return res;            
		}

		internal static void InitTariffs(BonusController.BonusContext cxt)
		{
			BonusType bonusType = cxt.Bonus;
			Currency currency = cxt.Currency;

			// для точек обслуживания он может быть null
			if(bonusType == null)
			{
				// Neither tariff stays null on this path, so the controller's tariff-exists checks
				// still report true.
				cxt.TariffOnBonusAdd = CreateDeniedTariff(cxt.Good);
				cxt.TariffOnPay = CreateDeniedTariff(cxt.Good);
				return;
			}

			BaseTariffAccessor tariffAccessor = DataAccessor<BaseTariff,BaseTariffAccessor>.CreateInstance();
			cxt.TariffOnBonusAdd = tariffAccessor.Select(cxt.Good, bonusType);
			cxt.TariffOnPay = tariffAccessor.Select(cxt.Good, currency);
		}
	}
}
