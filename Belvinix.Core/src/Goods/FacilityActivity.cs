/*
 * Sells a facility to a client. It resolves the service point's and the client's facility stocks
 * and stacks one double-sided transaction from the point to the client, with the quantity taken
 * from the length of the priced period.
 */
using System;
using Belvinix.Core.Transaction;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Seller;

namespace Belvinix.Core.Goods
{
	public class FacilityActivity
    {
        /// <summary>
        /// Both stocks are ref parameters, so the caller gets back the stocks resolved by
        /// AssertSpRights in place of what it passed. operationTime must not be default(DateTime);
        /// rights are asserted before that check.
        /// </summary>
        public static void SellFacility(TransactionStack stack, ref Facility spStock, ref Facility clientStock, ServicePoint servicePoint, SuperAccount client, System.DateTime operationTime, bool isOffline, PriceStack priceStack = null, PriceContext priceContext = null)
        {
            AssertSpRightsResult<Facility> assertSpRightsResult = spStock.AssertSpRights(clientStock, servicePoint, client);

            if (operationTime == new DateTime())
            {
                throw new System.ArgumentException("operationTime not set", "operationTime");
            }

            spStock = assertSpRightsResult.FoundSpStock;
            clientStock = assertSpRightsResult.FoundClientStock;

            decimal amount = 1;

            // The quantity is the period length in minutes when a price context is given and spans
            // more than one minute, otherwise 1, and fractional minutes are kept. For example,
            // From 10:00 to 11:30 gives 90, while a 30-second span or no context gives 1.
            if (priceContext != null)
            {
                TimeSpan ts = priceContext.To - priceContext.From;

                if (ts.TotalMinutes > 1)
                {
                    amount = (decimal)ts.TotalMinutes;
                }
            }

            TransactionController.AddToStack(stack,
                                                                    servicePoint,
                                                                    TransactionType.DoubleSided,
                                                                    assertSpRightsResult.FoundSpStock,
                                                                    assertSpRightsResult.FoundClientStock,
                                                                    amount: amount,
                                                                    operationTime: operationTime,
                                                                    isAllowChanges: true,
                                                                    isOffline: isOffline,
                                                                    priceStack: priceStack,
                                                                    priceContext: priceContext);
        }
    }
}
