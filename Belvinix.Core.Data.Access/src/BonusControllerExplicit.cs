using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Splits the cost with bonuses taken first, up to the opening bonus balance, and money
	/// covering the rest.
	/// </summary>
	public sealed class BonusControllerExplicit : BonusController
	{
		public BonusControllerExplicit(PriceContext priceContext, SuperAccount client,
		                               ServicePoint servicePoint, decimal totalCost,
		                               decimal moneyDelta, decimal bonusDelta, bool isAllowPureBonus = true, bool isNeedCheckSpBonuses = true)
			: base(priceContext, client,
			       servicePoint, totalCost, moneyDelta, bonusDelta, isAllowPureBonus, isNeedCheckSpBonuses)
		{
		}

		/// <summary>
		/// Вычисляет сумму необходимую для оплаты бонусами и деньгами.
		/// </summary>
		public override void Determine()
		{
			base.Determine();

			// определяем сможем ли мы оплатить деньгами
			IsCanPayByMoney = true;

			// This check reads the same opening bonus balance, BonusAmountInit, that is
			// actually spent below.
			decimal clientBonusAmount = IsClientBonusExists ? BonusAmountInit : 0;
			// For complete pay, the whole cost must be covered: a balance of 100 against a cost of
			// 120 is not enough. Otherwise, any positive balance will do.
			bool isClientBonusAmountEnough = IsCompletePay
			                                 	? clientBonusAmount >= _bonusContext.TotalCost
			                                 	: clientBonusAmount > 0;

			// возможно оплатить бонусами, когда есть бонусный счет и тарифы есть и позволяют пользоваться бонусами и их достаточно
			IsCanPayByBonuses = IsClientBonusExistsInDb && IsTariffOnBonusAddExists
			                    && IsTariffOnBonusPayExists && IsTariffOnBonusPayAllowded &&
			                    isClientBonusAmountEnough && IsServicePointHasBonus;

			// определяем кол-во
			// для возможности оплаты бонусами даем самыми первыми
			if (IsCanPayByBonuses)
			{
				// Bonuses spent are capped at the cost. For example, a balance of 150 against a
				// cost of 100 spends 100, and a balance of 40 spends 40 with 60 paid in money.
				decimal value = (BonusAmountInit > _bonusContext.TotalCost) ? _bonusContext.TotalCost : BonusAmountInit;
				_bonusContext.BonusAmount = value;
			}
			else
				_bonusContext.BonusAmount = 0;

			// указываем остаток за денежные 
			_bonusContext.MoneyAmount = _bonusContext.TotalCost - _bonusContext.BonusAmount;


			// вычисляем возможно ли начислить бонусы
			// для этого оплата должна быть полной и способ оплаты меняется на деньги
			// дополнительно нужен тариф начисления в данной точке
			IsCanAddBonuses = TariffOnBonusAddCanAddBonus && IsServicePointHasBonus;
			// Here points are earned on the full cost, even if part of it was paid with bonuses.
			BonusAmountToAdd = IsCanAddBonuses ? GetAmountValue(_bonusContext.TotalCost) : 0;
		}
	}
}
