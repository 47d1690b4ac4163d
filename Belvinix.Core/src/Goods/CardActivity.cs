/*
 * Moves a card from its current owner to a target super account and records the move as a linked
 * transaction on the caller's stack. Move first checks the requested operation against two things:
 * the in-memory owner and the owner stored in the database. It collects every failed check into
 * one message. It then works out the pledge amount, and finally reassigns ownership and pushes one
 * transaction that moves the card from a copy naming the old owner to the card itself.
 */
using System;
using System.Linq;
using System.Text;
using BLToolkit.Common;
using BLToolkit.Mapping;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Transaction;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;

// ReSharper disable RedundantNameQualifier

namespace Belvinix.Core.Goods
{
	public class CardActivity
    {
        /// <summary>
        /// Returns a copy of the card that still names the old owner, while the passed card now
        /// names targetSuperAccount. The pledge amount reaches the caller only through the out
        /// parameter and is not part of the stacked transaction. A defaultPrice of -1 means the
        /// pledge is priced from the tariff; any other value is used as the pledge directly.
        /// </summary>
        public static Card Move(TransactionStack transactionStack, ServicePoint sp, Card card, CardOperation cardOperation, SuperAccount targetSuperAccount, decimal defaultPrice, DateTime operationTime, bool isOffline, out decimal pledgeAmount)
        {
            bool isIllegal = false;
            StringBuilder sb = new StringBuilder();

            // The message starts with the formatted operation, and every failed rule appends its
            // reason, so one exception can report several problems at once.
            sb.AppendFormat(Properties.Resources.CardActivity_IfCardOperationNotValid_CardOperationIsInvalid, cardOperation);

            switch (cardOperation)
            {
                case CardOperation.GiveOut:
                case CardOperation.Sell:
                    // Selling or giving out is refused only when the current owner is both
                    // operatable and committed; the appended reason depends on whether that owner
                    // already is the target.
                    if (card.Owner.IsOperatable && card.Owner.IsCommitted)
                    {
                        isIllegal = true;

                        if (card.Owner.Equals(targetSuperAccount))
                        {
                            sb.Append(Properties.Resources.CardActivity_IfCardOperationNotValid_MovingToSameOwner);
                        }
                        else
                        {
                            sb.Append(Properties.Resources.CardActivity_IfCardOperationNotValid_OwnedByAnotherClient);
                        }
                    }

                    break;
                case CardOperation.Return:
                    // A return must go from a non-organization owner to an organization target.
                    // The owner is tested first, so a card owned by an organization reports only
                    // that reason.
                    if (card.Owner.IsOrganization)
                    {
                        isIllegal = true;
                        sb.Append(Properties.Resources.CardActivity_IfCardOperationNotValid_ReturnFormOrganisation);
                    }
                    else if (!targetSuperAccount.IsOrganization)
                    {
                        isIllegal = true;
                        sb.Append(Properties.Resources.CardActivity_IfCardOperationNotValid_ReturnNotToOrganisation);
                    }

                    break;
            }

            // Reads the owner id stored for this card. If no row is found, FirstOrDefault yields
            // 0, which then differs from any non-zero in-memory owner id.
            int ownerId = StockDataAccess<Card, CardAccessor>.CreateTable()
                .Where(_ => _.Id == card.Id)
                .Select(_ => _.Owner.Id)
                .FirstOrDefault();

            // A mismatch means the stored owner differs from the loaded one, so the move is
            // rejected even when the operation rules passed.
            if (ownerId != card.Owner.Id)
            {
                isIllegal = true;
                sb.AppendFormat(Properties.Resources.CardActivity_IfCardOperationNotValid_AlreadyMooved, ownerId);
            }
            if (isIllegal)
            {
                throw new CardOperationIsNotValidException(sb.ToString());
            }

            var targetMoney = targetSuperAccount.Money;
            if (targetMoney == null)
            {
                throw new TerminateException("Target money not found", false);
            }

            if (defaultPrice == -1)
            {
                //цену для залога берем сразу из тарифа

                //пытаемся выяснить, является ли карта транзитной(к чьему точно денежному ящику она будет привязана,либо для организации либо для физика)
                SuperAccount clientAccount = card.Owner.IsOrganization ? targetSuperAccount : card.Owner;

                DateTime startDate = DateTimeExtensions.Now;

                // Prices one unit of the card's media type in the target's currency, with all
                // three time arguments set to the same current moment.
                PriceContext priceContext = PriceManager.Instance.InitPriceContext(card.MediaType, targetMoney.Currency, null, 1, startDate, startDate, startDate, clientAccount, false);


                PriceStack priceStack = PriceManager.Instance.Calculate(priceContext);

                if (!priceStack.Allow)
                {
                    throw new PriceManagerException(string.Format(Properties.Resources.CardActivity_CreateCardActivity_PledgeIsDeniedByTariff, card.MediaType.Name));
                }

                pledgeAmount = priceStack.Amount;
            }
            else
            {
                pledgeAmount = defaultPrice;
            }


            SuperAccount oldSuperAccount = card.Owner;

            // The copy keeps the card's state under the old owner and becomes the source side of
            // the linked transaction, with the original card as the destination.
            Card forMonrovationSaStock = Card.CreateInstance();

            Map.ObjectToObject(card, forMonrovationSaStock);

            // The card is taken out of the target's stock list before its owner is switched to the
            // target.
            targetSuperAccount.AccountStocks.Remove(card);

            card.Owner = targetSuperAccount;
            forMonrovationSaStock.Owner = oldSuperAccount;
            
            // A card move always stacks an amount of 1.
            TransactionController.AddToStack(transactionStack,
                                                                    sp,
                                                                    TransactionType.Linked,
                                                                    forMonrovationSaStock,
                                                                    card,
                                                                    amount: 1,
                                                                    operationTime: operationTime,
                                                                    isAllowChanges: true,
                                                                    isOffline: isOffline);

            return forMonrovationSaStock;
        }
    }
}
