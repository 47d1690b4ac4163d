/*
 * Charges a client's abonement for a facility sold at a service point. Decide optionally checks
 * the pass limit, rejects an inactive abonement, and validates and calculates the tariff for the
 * facility type paid by the abonement's category. It then opens a master transaction on the
 * caller's stack, creating one if none was given. On that stack it sells the facility and debits
 * the abonement by the calculated price. Only the indication from the abonement move is returned.
 */
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction.Terminators;
using System;


namespace Belvinix.Core.Composite.Stirrup.Determination
{
	/// <summary>
	/// Определение телодвижений для звездочки со спискающей услугой для клиента с абонементом
	/// </summary>
	public class DecideFacilityForAbonement
	{
		/// <summary>
		/// Расчет движений
		/// </summary>
		/// <param name="servicePoint"></param>
		/// <param name="client"></param>
		/// <param name="spFacility"></param>
		/// <param name="abonement"></param>
		/// <param name="operationTime"></param>
		/// <param name="isOffline"></param>
		/// <param name="transactionStack"></param>
		/// <param name="isDecide"></param>
		public static IndicationInfo Decide(ServicePoint servicePoint, SuperAccount client,
		                           Facility spFacility,
		                           Abonement abonement,
		                           DateTime operationTime,
		                           bool isOffline,
		                           bool isDecide,
		                           ref TransactionStack transactionStack)
		{
			// The pass limit is checked only when deciding, and before the active check, so a
			// limit failure is reported first.
			if (isDecide)
			{
				PassLimitTerminator.AssertPassLimit(abonement, isOffline, operationTime);
			}
			// An inactive abonement stops the operation whether or not isDecide is set.
			if (!abonement.IsActive)
			{
				throw new TerminateException(
					abonement.Name + " не действителен",
					MessageHelper.InactiveMessage(abonement.AbonementType));
			}

			//определение на стороне сервера и клиента стоимости транзакции
			PriceContext priceContext;
			PriceStack priceStack;
			//списание фасилити
			Facility sourceFacility = spFacility;
			Facility destFacility = null;
			// The abonement's stock category serves as the means of payment for the tariff.
			var payMean = (PayMean)abonement.StockCategory;

			//Абоне - там только три варианта оплаты
			TariffController.Validate(sourceFacility.FacilityType, payMean, null, BookingPayMethod.AllowBooking, BookingPayMethod.PayInAdvance);

			GetTariffActivity.CalculateAndValidateTariff(sourceFacility.FacilityType, payMean,
			                                             operationTime, client, out priceContext,
			                                             out priceStack);

			// The stack is a ref parameter, so a stack created here is returned to the caller with
			// every entry below.
			if (transactionStack == null)
			{
				transactionStack = new TransactionStack();
			}
			// The master transaction is opened between the service point's account and the client
			// at the operation time, with no geography.
			TransactionController.StartMasterTransaction(transactionStack, servicePoint, servicePoint.SuperAccount, client,
			                                             null, operationTime, isOffline);

			// destFacility starts as null and is passed by ref together with the source facility.
			FacilityActivity.SellFacility(transactionStack, ref sourceFacility, ref destFacility, servicePoint, client,
			                              operationTime, isOffline, priceStack, priceContext);

			//списание абонемента с проходами
			var abonementMoveResult = AbonementActivity.RegisterAbonementMoving(operationTime, transactionStack, abonement,
			                                                                    null, servicePoint, priceStack.Amount, true,
			                                                                    isDecide, operationTime, operationTime,
			                                                                    isOffline, true, priceStack, priceContext);
			// Only the indication is returned; no display message is set here.
			return abonementMoveResult.Indication;
		}

		
	}
}
