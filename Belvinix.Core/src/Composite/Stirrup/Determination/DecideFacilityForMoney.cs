/*
 * Charges a client for a facility from money and bonus stocks. Decide validates the pass limits
 * and money policy, prices the facility over the operation window, and opens a master transaction
 * on the caller's stack, creating one if none was given. It then records the facility sale and the
 * implicit server discount on that stack. It asks the mix-pay calculation how to split the price
 * between bonus and money. After that it adds bonus accrual, the bonus payment and the money move
 * for the remainder. GetDisplayMessage then picks the text and indicator shown to the client. The
 * short overload uses the Terminate policy and a zero duration.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.MeansOfPay.ServicePointActivities;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction.Terminators;
using System;


namespace Belvinix.Core.Composite.Stirrup.Determination
{
	/// <summary>
	/// Определение телодвижений для звездочки со списывающей услугой
	/// </summary>
	public class DecideFacilityForMoney
	{
		/// <summary>
		/// Picks the message and indicator by which payment covers the total. Money alone comes
		/// first, then bonus alone, and otherwise a mix of both. It also decides whether this looks
		/// like the final pass the balance allows.
		/// </summary>
		private static void GetDisplayMessage(
			Money clientMoney,
			Bonus clientBonus,
			PriceStack priceStack,
			decimal totalPay,
			bool canPayMoney,
			decimal moneyAmountToPay,
			bool canPayBonus,
			decimal bonusAmountToPay,
			out string displayMessage,
			out Indicate indication)
		{
			// The currency's indicator is the default, and it is kept only in the money branch.
			// Every branch below replaces the default message.
			indication = clientMoney.Currency.Indicator;
			displayMessage = "Запрет доступа";
			var overdraft = priceStack != null ? priceStack.Overdraft : Decimal.Zero;

			var isFinalPass = false;

			// A balance of 30 against a money payment of 50 leaves -20, so the overdraft wording
			// is used.
			var isOverdraft = (clientMoney.Amount - moneyAmountToPay) < decimal.Zero;

			var moneyMessage = isOverdraft
				? MessageHelper.MoneyOverdraft()
				: MessageHelper.MoneyDeposit();

			if (canPayMoney && moneyAmountToPay >= totalPay)
			{
				displayMessage = MessageHelper.MoneyPay(clientMoney.Amount, moneyAmountToPay, moneyMessage);
				// A final pass is one where what remains after paying is no more than one more
				// payment. A balance of 150 paying 80 leaves 70, and 70 ≤ 80, so it is true.
				isFinalPass = clientMoney.Amount - moneyAmountToPay <= moneyAmountToPay;
			}
			else if (canPayBonus && bonusAmountToPay >= totalPay)
			{
				indication = clientBonus.BonusType.Indicator;
				displayMessage = MessageHelper.BonusPay(clientBonus.Amount, bonusAmountToPay);
				// Both the money balance and the bonus balance, each reduced by the bonus payment,
				// must be at most that payment.
				isFinalPass = clientMoney.Amount - bonusAmountToPay <= bonusAmountToPay &&
				              clientBonus.Amount - bonusAmountToPay <= bonusAmountToPay;
			}
			else
			{
				indication = clientBonus.BonusType.Indicator;

				displayMessage = MessageHelper.BonusMoneyPay(bonusAmountToPay,
															 moneyAmountToPay,
															 moneyMessage,
															 clientBonus.Amount,
															 clientMoney.Amount);
				// Money 40 plus bonus 20, paying 30 money and 10 bonus, leaves 20 ≤ 40, so it is a
				// final pass.
				isFinalPass = clientMoney.Amount + clientBonus.Amount - (bonusAmountToPay + moneyAmountToPay) <=
				              (bonusAmountToPay + moneyAmountToPay);
			}

			// When the chosen indicator has no access code, the money owner's client-category
			// indicator is used if it has one.
			if (indication.AccessCode == Data.Model.Base.Indicate.NoIndicate.AccessCode)
			{
				var owner = clientMoney.Owner;

				if (owner.ClientCategory.Indicator.AccessCode != Data.Model.Base.Indicate.NoIndicate.AccessCode)
				{
					indication = owner.ClientCategory.Indicator;
				}
			}

			// A nonzero configured last-pass access code overrides any indicator chosen above with
			// a new one carrying that code.
			if (isFinalPass && Configuration<GlobalConfiguration>.Global.LastPassAccessCode != 0)
			{
				indication = Indicate.CreateInstance();
				indication.AccessCode = Configuration<GlobalConfiguration>.Global.LastPassAccessCode;
			}
		}

		/// <summary>
		/// По умолчанию проигнорируем отстутствие денег , возвращаемое политикой PayAnyway, для сохранения обратной совместимости . В частности юнит-тесты кучи мест расчитывают на отсутвстие такой политики. Хотя это сомнительный способ обратной совместимости
		///  потому что пепеданная политика банальным образом сломается.
		/// </summary>
		/// <param name="servicePoint"></param>
		/// <param name="client"></param>
		/// <param name="sourceFacility"></param>
		/// <param name="clientMoney"></param>
		/// <param name="operationTime"></param>
		/// <param name="isOffline"></param>
		/// <param name="stack"></param>
		/// <param name="moneyIsUsed"></param>
		public static IndicationInfo Decide(ServicePoint servicePoint,
		                                    SuperAccount client,
		                                    Facility sourceFacility,
		                                    Money clientMoney,
		                                    DateTime operationTime,
		                                    bool isOffline,
		                                    ref TransactionStack stack,
		                                    out bool moneyIsUsed)
		{
			// Uses the Terminate policy, a zero duration and isDecide set to true.
			return Decide(servicePoint, client, sourceFacility, clientMoney, operationTime, isOffline, MoneyNotEnoughPolitics.Terminate, new TimeSpan(), ref stack, out moneyIsUsed);
		}

		/// <summary>
		/// Расчет списывающей услуги
		/// </summary>
		/// <param name="servicePoint"></param>
		/// <param name="client">Id клиента</param>
		/// <param name="sourceFacility"></param>
		/// <param name="clientMoney">Выбранная касса у клиента</param>
		/// <param name="operationTime"></param>
		/// <param name="isOffline"></param>
		/// <param name="moneyPolitics">в больших количествах опасно</param>
		/// <param name="duration">Продолжительность транзакции</param>
		/// <param name="stack">Существующий стек транзакций</param>
		/// <param name="moneyIsUsed">Списаны ли какие либо деньги</param>
		/// <param name="isDecide"></param>
		public static IndicationInfo Decide(ServicePoint servicePoint,
											SuperAccount client,
											Facility sourceFacility,
											Money clientMoney,
											DateTime operationTime,
											bool isOffline,
											MoneyNotEnoughPolitics moneyPolitics,
											TimeSpan duration,
											ref TransactionStack stack,
											out bool moneyIsUsed,
											bool isDecide = true)
		{

			if (isDecide)
			{
				// The per-stock pass limit is asserted only when deciding. The offline
				// actualisation check below runs in every case.
				PassLimitTerminator.AssertPassLimit(clientMoney, isOffline, operationTime);
			}
			PassLimitTerminator.AssertOfflineActualisation(isOffline, operationTime);
			// NoMore would take the whole balance, so it is rejected before anything is priced.
			if (moneyPolitics == MoneyNotEnoughPolitics.NoMore)
			{
				throw new TerminateException("Неверное политика снятия денег - нельзя снимать всё");
			}

			// A default operation time becomes the current time before CheckPassLimit, the tariff
			// and every transaction use it.
			operationTime = operationTime == default(DateTime) ? DateTimeExtensions.Now : operationTime;

			PassLimitTerminator.CheckPassLimit(clientMoney, isOffline, operationTime);

			//определение на стороне сервера и клиента стоимости транзакции
			TariffController.Validate(sourceFacility.FacilityType, clientMoney.Currency, null, BookingPayMethod.AllowBooking, BookingPayMethod.PayInAdvance);
			PriceContext priceContext;
			PriceStack priceStack;

			// The tariff window runs from operationTime to operationTime plus duration. The zero
			// duration from the short overload gives a zero-length window.
			TimeTariffActivity.Calculate(client, sourceFacility.FacilityType, clientMoney.Currency,
			                             operationTime,
			                             operationTime + duration,
			                             TimeSpan.Zero,
			                             out priceContext,
			                             out priceStack,
			                             operationTime);

			PriceValidatorActivity.Validate(priceStack.Amount);

			var sourceFacility1 = sourceFacility;
			Facility destFacility = null;

			// Bonus stocks are looked up only when a bonus type is configured; otherwise both are
			// null.
			var bonusType = SkiObjectsHelper.Bonus;
			var sellerBonus = bonusType != null ? servicePoint.FindAccountStockWithPrimaryProperty<Bonus>(bonusType) : null;
			var clientBonus = bonusType != null ? client.FindAccountStockWithPrimaryProperty<Bonus>(bonusType) : null;

			// The stack is a ref parameter, so a stack created here is returned to the caller.
			if (stack == null)
			{
				stack = new TransactionStack();
			}

			TransactionController.StartMasterTransaction(stack, servicePoint, servicePoint.SuperAccount, client,
														 null, operationTime, isOffline);

			FacilityActivity.SellFacility(stack, ref sourceFacility1, ref destFacility, servicePoint, client,
			                              operationTime, isOffline, priceStack, priceContext);

			// The discount is registered on the stack before the mix-pay split is calculated.
			var disResult = DiscountActivity.RegisterDiscountMoving(DiscountSource.Server, DiscountAssignType.Implicit, CheckRightParam.IsSignatoryClient, null, null,servicePoint, client, Decimal.Zero, priceContext, priceStack, stack, operationTime, isOffline);

			var result = MixPayControllerActivity.CalculateMixPay(operationTime, servicePoint, client, sourceFacility.FacilityType, priceStack.Amount, Decimal.Zero, Decimal.Zero, null);
			// moneyIsUsed is true only when the split assigns a positive money amount.
			moneyIsUsed = result.MoneyAmountToPay > decimal.Zero;
			// Bonus accrual is added only when allowed and positive.
			if (result.CanAddBonus && result.BonusAmountToAdd > decimal.Zero)
			{
				AddBonusActivity.Add(stack, sellerBonus, clientBonus, servicePoint, client, result.BonusAmountToAdd, CheckRightParam.IsSignatoryClient, operationTime, isOffline, null, null);
			}
			if (result.CanPayBonus && result.BonusAmountToPay > decimal.Zero)
			{
				PayBonusActivity.RegisterBonusMove(stack, sellerBonus, clientBonus, servicePoint, client, result.BonusAmountToPay, true, CheckRightParam.IsSignatoryClient, operationTime, isOffline, null, null);
			}

			// Offline operation with the offline-overdraft setting forces PayAnyway over the
			// caller's policy.
			var overdraftPolitics = isOffline && Configuration<GlobalConfiguration>.Global.OfflineAllowOwerdraft
				                        ? MoneyNotEnoughPolitics.PayAnyway
				                        : moneyPolitics;
			// When only bonuses pay, the money move runs under PayAnyway, so a short money balance
			// does not stop it.
			if (!moneyIsUsed && result.CanPayBonus && result.BonusAmountToPay > decimal.Zero )
			{
				//если хотя бы списываем бонусы, то, очевидно , запас у денег не нужен (в случае с валютой это не так, но такое сейчас невозможно)
				overdraftPolitics = MoneyNotEnoughPolitics.PayAnyway;
			}
			// The money amount is the tariff price minus any bonus paid. For a price of 100 with
			// 30 paid by bonus, 70 is moved. The move is registered even when moneyIsUsed is
			// false.
			ServicePointMoneyActivity.RegisterMoneyMove(stack, null, clientMoney, servicePoint, client,
														priceStack.Amount - (result.CanPayBonus ? result.BonusAmountToPay : Decimal.Zero),
														priceStack.Overdraft,
														CheckRightParam.OnlyClientMayUse, overdraftPolitics, true, operationTime, isOffline, priceStack, priceContext);

			string messageToDisplay;

			Indicate indication;

			// The tariff price is passed as the total the display message compares each payment
			// against.
			GetDisplayMessage(clientMoney, clientBonus, priceStack, priceStack.Amount, result.CanPayMoney, result.MoneyAmountToPay, result.CanPayBonus, result.BonusAmountToPay, out messageToDisplay, out indication);

			return new IndicationInfo 
				       {
					       Indication = indication,
					       MessageToDisplay = messageToDisplay
				       };
		}
	}
}
