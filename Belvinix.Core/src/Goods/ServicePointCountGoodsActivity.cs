/*
 * Moves a counted quantity of goods between a service point and a client as one double-sided
 * transaction.
 */
using Belvinix.Core.Controllers;
using Belvinix.Core.Transaction;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Goods
{
    public class ServicePointCountGoodsActivity
    {
        /// <summary>
        /// AssertSpRights resolves both stocks before anything is stacked. isFromClient picks the
        /// direction: true moves from the client stock to the service point stock, false the
        /// reverse. count is stacked as the amount without any check in this method.
        /// </summary>
        public static void Move(TransactionStack transactionStack, ServicePoint servicePoint, SuperAccount client, CountGood servicePointCountGood, CountGood clientCountGood, decimal count, System.DateTime operationTime, bool isFromClient , bool isOffline)
        {
            AssertSpRightsResult<CountGood> assertSpRightsResult = servicePointCountGood.AssertSpRights(clientCountGood, servicePoint, client);
            TransactionController.AddToStack(transactionStack,
                                                                    servicePoint,
                                                                    TransactionType.DoubleSided,
                                                                    isFromClient? assertSpRightsResult.FoundClientStock : assertSpRightsResult.FoundSpStock,
                                                                    isFromClient ? assertSpRightsResult.FoundSpStock : assertSpRightsResult.FoundClientStock,
                                                                    amount: count,
                                                                    operationTime: operationTime,
                                                                    isAllowChanges:true,
                                                                    isOffline: isOffline);
        }
    }
}
