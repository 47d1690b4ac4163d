using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс содержит возможности для вычисления оплаты и накопления бонусов для товаров по тарифам.
	/// Вычисляет только суммы с учетом того, что клиент пошел в кассу оплачивать продажу.
	/// </summary>
	/// <remarks>Клиент никогда не оплачивает в кассе товар, который он не может оплатить. Таких товаров не существует.</remarks>
	public sealed class BonusControllerImplicit : BonusController
	{
		public BonusControllerImplicit(
			PriceContext priceContext, SuperAccount client, ServicePoint servicePoint, 
			decimal totalCost, decimal moneyDelta = 0, decimal bonusDelta = 0, bool isAllowPureBonus = true, bool isNeedCheckSpBonuses = true)
			: base(priceContext, client, servicePoint, totalCost, moneyDelta, bonusDelta, isAllowPureBonus, isNeedCheckSpBonuses)
		{
			
		}

		private bool IsMoneyEnoughForCompletePay
		{
			get { return _bonusContext.TotalCost <= MoneyAmountInit; }
		}

		private bool IsBonusEnoughForCompletePay
		{
			get { return _bonusContext.TotalCost <= BonusAmountInit; }
		}

		/// <summary>
		/// Вычисляет сумму необходимую для оплаты бонусами и деньгами.
		/// </summary>
		public override void Determine()
		{
			// вычисления для выбранного товара
			base.Determine();

			
			// если оплата полная
			if (IsCompletePay)
				DeterminePayMeanComplete();
			else
				DeterminePayMeanIncomplete();

			// определяем сможем ли мы оплатить деньгами
			bool isClientMoneyExists = IsClientMoneyExistsInDb && IsTariffOnBonusPayExists;
			IsCanPayByMoney = isClientMoneyExists;

			IsCanPayByBonuses = IsClientBonusExistsInDb && IsTariffOnBonusAddExists && IsTariffOnBonusPayExists && IsTariffOnBonusPayAllowded &&
								IsServicePointHasBonus;

			// если нет денег, но есть тариф на оплату, то добавляем деньги
			_bonusContext.MoneyAmount = isClientMoneyExists && !IsCanPayByBonuses ? _bonusContext.TotalCost : _bonusContext.MoneyAmount;

			// если нет тарифа на оплату, но есть тариф на добавление
			// если тариф был запрещен из-за того что бонусов нет, то определяем что можно
			if(!IsTariffOnBonusPayExists && IsTariffOnBonusAddExists)
				IsCanPayByBonuses = true;
			else
				_bonusContext.BonusAmount = IsCanPayByBonuses ? _bonusContext.BonusAmount : 0;

			// This applies the service point check again, because the branch above may have set
			// the flag to true without it.
			IsCanPayByBonuses = IsCanPayByBonuses && IsServicePointHasBonus;

			// вычисляем возможно ли начислить бонусы
			// для этого оплата должна быть полной и способ оплаты меняется на деньги
			// дополнительно нужен тариф начисления в данной точке
			IsCanAddBonuses = TariffOnBonusAddCanAddBonus && IsServicePointHasBonus && MoneyAmount > 0 && BonusAmount <= 0;
			// Points are earned only on a money-only purchase, and they are computed from the
			// money amount.
			BonusAmountToAdd = IsCanAddBonuses ? GetAmountValue(MoneyAmount) : 0;
		}

		private void DeterminePayMeanIncomplete()
		{
			// Starts from zero, so any path that sets only one side leaves the other at zero.
			_bonusContext.SetValues(0, 0);

			switch (OrderOfPayments)
			{
				case OrderOfPayments.MoneyFirst:
					DetermineIncompletePayMeanMoneyFirst();
					break;
				case OrderOfPayments.BonusFirst:
					DetermineIncompletePayMeanBonusFirst();
					break;
				default:
					throw new PriceManagerException(OrderOfPayments + " is not supported");
			}
		}

		private void DetermineIncompletePayMeanBonusFirst()
		{
			if (BonusAmountInit >= _bonusContext.TotalCost)
				_bonusContext.DecideAllByBonus();
			else
			{
				_bonusContext.MoneyAmount = _bonusContext.TotalCost - BonusAmountInit;
				_bonusContext.BonusAmount = BonusAmountInit;
			}
		}

		private void DetermineIncompletePayMeanMoneyFirst()
		{
			/* 1 - решаем сколько и бонусами и деньгами 
			 * 2 - если денег достаточно - все оплачиваем деньгами, бонусы не трогаем
			 * 3 - если денег не достаточно для полной оплаты - все оплачиваем бонусами
			 * 4-5 - если и денег и бонусов не достаточно - денги отдаем в кредит, бонусы опять режутся полностью 
			 */
			if (MoneyAmountInit >= 0 && IsMoneyEnoughForCompletePay)
				_bonusContext.DecideAllByMoney();
			else if (MoneyAmountInit >= 0 && MoneyAmountInit < _bonusContext.TotalCost && BonusAmountInit >= _bonusContext.TotalCost - MoneyAmountInit)
			{
				_bonusContext.MoneyAmount = MoneyAmountInit;
				_bonusContext.BonusAmount = _bonusContext.TotalCost - MoneyAmountInit;
			}
			else if (IsBonusEnoughForCompletePay)
				_bonusContext.BonusAmount = _bonusContext.TotalCost;
			else
			{
				// If neither is enough, all bonuses are spent and money is charged for the rest,
				// even beyond its balance. For example, bonus 20 against a cost of 100 charges 80
				// in money.
				_bonusContext.MoneyAmount = _bonusContext.TotalCost - BonusAmountInit;
				_bonusContext.BonusAmount = BonusAmountInit;
			}
		}

		/// <summary>
		/// Complete pay means the cost comes from a single account, never a split. When neither
		/// account is enough, money is charged.
		/// </summary>
		private void DeterminePayMeanComplete()
		{
			
			// обнуляем
			_bonusContext.SetValues(0, 0);

			// в первую очередь можно потратить деньги, чтобы не тратить бонусы
			if (!IsMoneyEnoughForCompletePay && IsBonusEnoughForCompletePay)
				_bonusContext.DecideAllByBonus();
				// если бонусов не хватает для полной покупки, но хватает на денежном 
			else if (!IsBonusEnoughForCompletePay && IsMoneyEnoughForCompletePay)
				_bonusContext.DecideAllByMoney();
				// если их не хватает, то бонусы мы все равно не тратим
			else if (!IsBonusEnoughForCompletePay && !IsMoneyEnoughForCompletePay)
				_bonusContext.DecideAllByMoney();
				// если оплачивать полностью можно и бонусами и деньгами, то учет в соответствии с оплатой
			else
			{
				switch (OrderOfPayments)
				{
					case OrderOfPayments.MoneyFirst:
						_bonusContext.DecideAllByMoney();
						break;
					case OrderOfPayments.BonusFirst:
						_bonusContext.DecideAllByBonus();
						break;
					default:
						throw new PriceManagerException(OrderOfPayments + " is not supported");
				}
			}
		}
	}
}
