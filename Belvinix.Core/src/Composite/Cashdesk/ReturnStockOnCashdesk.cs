/*
 * Handles a client's return of one stock item at a cash desk, recording everything on one master
 * transaction from the client to the service point. The item's runtime type picks the path: count
 * good, count ticket, abonement or card; any other type is refused. With a known client, a
 * matching unreturned kursovka detail is marked as returned. The refund then goes either straight
 * out of the service point's cash or to the client's deposit, optionally paid out in cash from
 * there.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using System.Linq;

    using BLToolkit.Data;
    using BLToolkit.Data.Linq;

    using Common;
    using Common.Misc;

    using Controllers;
    using Data.Access.Helpers;
    using Data.Model.Abonements;
    using Data.Model.Accounting;
    using Data.Model.Base;
    using Data.Model.CountGoods;
    using Data.Model.Kursovki;
    using Data.Model.MoneyStocks;
    using Data.Model.PlaceBooking;
    using Data.Model.Seller;
    using Data.Model.ServicePoints.Base;
    using Data.Model.Tariffs;
    using Data.Model.Ticket;

    using Goods;

    using Internals;

    using MeansOfPay;
    using MeansOfPay.ServicePointActivities;

    using Properties;

    using Transaction;

    public class ReturnStockOnCashdesk
    {
        /// <summary>
        /// Возврат товара клиента на кассе
        /// </summary>
        /// <param name="transactionStack"></param>
        /// <param name="servicePoint"></param>
        /// <param name="client">Может быть null</param>
        /// <param name="stockToReturn"></param>
        /// <param name="moneyAmount"></param>
        /// <param name="returnToCash"></param>
        /// <param name="operationTime"></param>
        /// <param name="isOffline"></param>
        public static void Return(
            TransactionStack transactionStack, SuperAccount client, ServicePoint servicePoint, 
            AccountStock stockToReturn, decimal moneyAmount, bool returnToCash, DateTime operationTime, bool isOffline = false,
            ICheckDetailId goods = null)
        {
            // client may be null, which means an anonymous return.
            TransactionController.StartMasterTransaction(
                transactionStack, servicePoint, client, servicePoint.SuperAccount, null, operationTime, isOffline, goods: goods);

            // The casts are tested in this order, and the first one that is not null decides the
            // path.
            var countGood = stockToReturn as CountGood;
            var countTicket = stockToReturn as CountTicket;
            var abonement = stockToReturn as Abonement;
            var card = stockToReturn as Card;

            Money money = SkiObjectsHelper.FindMoney(servicePoint);

            if (countGood != null)
            {
                if (client == null)
                {
                    // Without a client, one unit enters the count good from no source account.
                    TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.OneSided, null, countGood, 1, operationTime, isOffline, true);
                }
                else
                {
                    // Mirrors the sale move in SellGoodsForMoney with the two stock positions
                    // swapped and the flag set to true.
                    ServicePointCountGoodsActivity.Move(
                        transactionStack, servicePoint, client, null, countGood, 1, operationTime, true, isOffline);
                }
            }
            else if (countTicket != null)
            {
                TicketMoveActivity.Return(transactionStack, servicePoint, client, null, null, countTicket, operationTime, isOffline);
            }
            else if (abonement != null)
            {
                AbonementMoveActivity.Return(transactionStack, servicePoint, client, abonement, null, null, operationTime, isOffline);
                // Runs later through the stack's database actions, so booking rows of this
                // abonement still in BookingTransaction status become Returned only when the stack
                // is executed.
                transactionStack.AdditionalDbActions.Add((db) => {
                    var q = from abi in db.GetTable<ActivityBookingInfo>() join
                            a in db.GetTable<BookingAccountStock>() on abi.Id equals a.ActivityBookingInfo.Id
                            where a.Parent.Id == abonement.Id && abi.BookingStatus == ActivityBookingInfoStatus.BookingTransaction select abi;

                    q.Set(_ => _.BookingStatus, ActivityBookingInfoStatus.Returned).Update();
                });
            }
            else if (card != null)
            {
                // Only the owning client may return a card; with a null client this check also
                // refuses the return.
                if (!card.Owner.Equals(client))
                    throw new TerminateException(Resources.ReturnStockOnCashdesk_Return_NotCurrentClientCard, false);

                if (card.IsDiscount)
                    throw new TerminateException(Resources.ReturnStockOnCashdesk_Return_CantReturnDiscountCard, false);

                PriceStack priceStack;
                PriceContext priceContext;
                MoneyPledge moneyPledge;
                MoneyPledgeDetail moneyPledgeDetail;
                decimal actualPrice;
                // actualPrice from the pledge lookup is overwritten by the out argument of the
                // move below.
                MoneyPledgeReturn.GetPledge(
                    transactionStack, servicePoint, money, card, client, operationTime, isOffline, true, 
                    out priceStack, out priceContext, out moneyPledge, out moneyPledgeDetail, out actualPrice);

                CardActivity.Move(
                    transactionStack, servicePoint, card, CardOperation.Return, servicePoint.SuperAccount,
                    -1, operationTime, isOffline, out actualPrice);
            }
            else
            {
                // The refusal message carries the name of the unsupported stock.
                throw new TerminateException(Resources.ReturnStockOnCashdesk_Return_UnableToReturn_+stockToReturn.Name, false);
            }

            // Если на соответствующей кносковке лежит товар для возврата, помечаем его как возвращенный.
            if (client != null)
            {
                // The type-specific entries are already on the stack at this point, so they are
                // included in the count below.
                int retId = stockToReturn.Id;
                // A separate DbManager is opened just to read the unreturned details; the update
                // itself is deferred to the stack.
                using (var db = new DbManager())
                {
                    var details = db.GetTable<KursovkaDetail>().Where(d => d.AccountStockId == retId && d.ReturnTime == null)
                        .ToList();
                    if (details.Count != 0)
                    {
                        // N -е возвращения этого aid по порядку. Соответственно N запись, 
                        // помечаем как недавно возвращенную, осталгные оставляем непомеченными
                        int n = transactionStack.Count(a => a.From != null && a.From.Id == retId);

                        // n is how many stack entries take from this stock. For example, with n =
                        // 2 the second unreturned detail is marked. With n = 0, Skip(-1) skips
                        // nothing and the first detail is used.
                        var detail =
                            details.Skip(n - 1).FirstOrDefault();
                        if (detail != null)
                        {
                            detail.ReturnTime = operationTime;
                            detail.ReturnCost = moneyAmount;
                            detail.ReturnServicePointId = servicePoint.Id;
                            transactionStack.AdditionalDbActions.Add(_ => _.Update(detail));
                        }
                    }
                }
            }

            if (client == null)
            {
                // For an anonymous client, the refund leaves the service point's money with no
                // destination stock.
                TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.OneSided, money, null, moneyAmount, operationTime, isOffline, true);
            }
            else
            {
                Money clientMoney = SkiObjectsHelper.FindMoney(client);

                // For a known client, the refund is credited to the client's deposit, which must
                // already exist.
                ServicePointMoneyActivity.RegisterMoneyMove(
                        transactionStack, money, clientMoney, servicePoint, client, moneyAmount, 0,
                        CheckRightParam.DepositShouldExists, MoneyNotEnoughPolitics.Exception, false,
                        operationTime, isOffline);

                // The same amount is then paid out in cash, throwing if the deposit cannot cover
                // it.
                if (returnToCash)
                {
                    ReturnDepositToCashInternal.Return(
                        transactionStack, client, servicePoint, clientMoney, moneyAmount, MoneyNotEnoughPolitics.Exception, 
                        operationTime, isOffline);
                }
            }
        }
    }
}
