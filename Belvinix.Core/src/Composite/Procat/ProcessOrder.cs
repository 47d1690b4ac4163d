/*
 * Records a rental (procat) order step for one client at one service point: it gives out and takes
 * back single inventory items and packets, and records the matching transactions on a shared
 * TransactionStack. The private DoProcessOrder validates the input, opens a master transaction,
 * and then handles loose inventory, then packet moves, then redeemed reservations. Each give-out
 * adds an open OrderDetail to the LeaseOrder, and each return closes the first open detail for
 * that stock. Saving the order and the reservations is not done here: it is queued as
 * AdditionalDbActions on the stack, so nothing is written until the stack itself runs.
 */
namespace Belvinix.Core.Composite.Procat
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Belvinix.Common;
    using Belvinix.Common.Misc;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Controllers.TransactionStuff;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Base;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Discounts;
    using Belvinix.Core.Data.Model.Misc;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Packets;
    using Belvinix.Core.Data.Model.Procat;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Goods;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Core.MeansOfPay.ServicePointActivities;
    using Belvinix.Core.Data.Model.Procat.Reservation;
    using Belvinix.Core.SkiLease;
    using Belvinix.Core.SkiLease.Packets;
    using Belvinix.Core.Transaction;
    using Tarifficators;

    // разбиение по метрикам проблематично из-за связности данного класса (высчитывалось)
    // ReSharper disable ClassWithTooManyMethods
    public class ProcessOrder
    {
        #region private static methods

        /// <summary>
        /// Returns the packet at the enumerator's current position, or null if the enumerator was
        /// never created.
        /// </summary>
        private static PacketMove GetCurPacket(IEnumerator<PacketMove> packetEnumerator)
        {
            return packetEnumerator == null ? null : packetEnumerator.Current;
        }

        /// <summary>
        /// Returns the organisation super-account that owns the service point, or null when no
        /// service point is given.
        /// </summary>
        private static SuperAccount GetOrganisation(ProcatService procatService)
        {
            return procatService != null ? procatService.SuperAccount : null;
        }

        /// <summary>
        /// Rejects bad input before any transaction is started, so a failure here leaves the stack
        /// and the order unchanged. It checks for nulls first and positive ids second, then the
        /// account kinds, then each pending item and finally that both sides have a Money stock.
        /// </summary>
        private static void ValidateInputArgs(
            SuperAccount client, ProcatService ps, LeaseOrder order, IEnumerable<InventoryBase> pendingChanges,
            SuperAccount discountOwner)
        {
            if (ps == null)
            {
                throw new ValidationNullPropException("procatService");
            }

            if (client == null)
            {
                throw new ValidationNullPropException("client");
            }

            if (pendingChanges == null)
            {
                throw new ValidationNullPropException("orderChanges");
            }

            if (order == null)
            {
                throw new ValidationException("Суперсчёт клиента не содержит заказа");
            }

            // Compares by id: the order must belong to the client passed in.
            if (order.SuperAccountId != client.Id)
            {
                throw new ValidationException("Владелец заказа и клиент не совпадают");
            }

            if (ps.Id <= 0)
            {
                throw new ValidationException("procatService" + Stock.PropNameId + " is wrong");
            }

            if (client.Id <= 0)
            {
                throw new ValidationException("client" + Stock.PropNameId + " is wrong");
            }

            if (ps.SuperAccount == null)
            {
                throw new ValidationException("procatService.SuperAccount is null");
            }

            if (ps.SuperAccount.Id <= 0)
            {
                throw new ValidationException("procatService.SuperAccount.Id is wrong");
            }

            if (client.IsOperatable == false)
            {
                throw new ValidationException("client is not client type SA");
            }

            if (ps.SuperAccount.IsOrganization == false)
            {
                throw new ValidationException(ps.Name + ".SuperAccount is not organisation type SA");
            }

            // A discount owner with the client's id must be the very same instance, so that
            // changes made through one reference show up in the other.
            if (discountOwner != null && discountOwner.Id == client.Id && discountOwner != client)
            {
                throw new ValidationException("Client is DiscountOwner, but objects not same");
            }

            foreach (var itemInventory in pendingChanges)
            {
                if (itemInventory == null)
                {
                    throw new ValidationNullPropException("element of orderChanges");
                }

                if (itemInventory.Id <= 0)
                {
                    throw new ValidationException("element of orderChanges " + Stock.PropNameId + " is wrong");
                }

                if (itemInventory.Owner == null)
                {
                    throw new ValidationException("element of orderChanges SuperAccount is null");
                }

                if (itemInventory.Owner.Id <= 0)
                {
                    throw new ValidationException("element of orderChanges SuperAccount is wrong");
                }

                int ownerId = itemInventory.Owner.Id;
                // Each item must belong either to the organisation (a give-out) or to the client
                // (a return); ProcessPendingInventory relies on this to pick the direction.
                bool checkClientSp = ownerId == ps.SuperAccount.Id || ownerId == client.Id;
                if (checkClientSp == false)
                {
                    throw new ValidationException(
                        "Неверный владелец инвентаря (если при выдаче - значит инвентарь и точка обслуживания " +
                        "принадлежат разным счетам)");
                }

                // The id check alone is not enough: the owner must also be the same object
                // reference as the organisation or the client, not just a copy with an equal id.
                bool checkDiffSAEqual = itemInventory.Owner == ps.SuperAccount || itemInventory.Owner == client;
                if (checkDiffSAEqual == false)
                {
                    throw new ValidationException(
                        "Неверный владелец инвентаря (суперсчёт инвентаря и клиента\\точки обслуживания - разные объекты)");
                }

                // Only zero is rejected here; a negative amount passes this check.
                if (itemInventory.Amount == 0)
                {
                    throw new ValidationException("element of orderChanges amount is zero");
                }

                // The service point's own stocks cannot be moved as order items.
                if (ps.AccountStocks.Contains(itemInventory))
                {
                    throw new ValidationException(
                        string.Format("Инвентарь {0} принадлежит точке обслуживания", itemInventory));
                }
            }

            // Both money stocks are only checked to exist here; they are read later during
            // give-out and return pricing.
            Money clientMoney = client.Money;
            if (clientMoney == null)
            {
                throw new ValidationException(
                    "Не получилось найти деньги у клиента");
            }

            Money spMoney = ps.Money;
            if (spMoney == null)
            {
                throw new ValidationException(
                    "Не получилось найти деньги сервис-пойнта");
            }
        }

        /// <summary>
        /// Creates the enumerator from orderChanges only when the ref is still null. If an
        /// enumerator was already set (as NeedToContinuePacket does), it is advanced instead and
        /// orderChanges is ignored.
        /// </summary>
        private static bool NeedToContinue(IEnumerable<InventoryBase> orderChanges, ref IEnumerator<InventoryBase> enumerator)
        {
            if (enumerator == null)
            {
                enumerator = orderChanges.GetEnumerator();
            }

            bool retval = enumerator.MoveNext();

            return retval;
        }

        /// <summary>
        /// Advances to the next packet move, creating the packet enumerator on the first call. On
        /// success it replaces invEnumerator with an enumerator over that packet's own inventories,
        /// so the next NeedToContinue loop walks the packet's items rather than the loose pending
        /// changes.
        /// </summary>
        private static bool NeedToContinuePacket(
            IEnumerable<PacketMove> packetMoves, 
            ref IEnumerator<InventoryBase> invEnumerator,
            ref IEnumerator<PacketMove> packetEnumerator)
        {
            if (packetEnumerator == null)
            {
                packetEnumerator = packetMoves.GetEnumerator();
            }

            bool retval = packetEnumerator.MoveNext();

            if (retval)
            {
                var packetMove = GetCurPacket(packetEnumerator);
                // The inventory enumerator is reset for every packet; an enumerator left over from
                // the previous packet is dropped.
                invEnumerator = packetMove.InventoriesInPacket.GetEnumerator();
            }

            return retval;
        }

        /// <summary>
        /// Called after the give-out transaction has been stacked. It refuses to open a second
        /// detail for an item that is already out, then records the detail against the client's
        /// copy of the item.
        /// </summary>
        private static void AddToOrderObject(TransactionStack ts, LeaseOrder order, SuperAccount client, DateTime operationTime, InventoryBase curInventory)
        {
            // подвешеваем событие на генерацию воутера для очередной выдачи
            OrderDetail detail = order.GetFirstOpenedEntry(curInventory.Id);
            if (detail != null)
            {
                throw new InvalidOperationException(string.Format(
                    "Уже есть запись о выдаче инвентаря №{0} (с кодом {1})", curInventory.Id, curInventory.Code));
            }

            // The give-out leaves a compatible stock in the client's account. The order detail
            // points at that stock rather than at the organisation's original, so GiveOut must run
            // first.
            var inventory = InventoryBase.GetCompatibleInventory(curInventory, client.AccountStocks);

            if (inventory == null)
            {
                throw new InvalidOperationException("Инвентарь не найден у клиента после выдачи");
            }

            AddDetailToOrder(ts, order, inventory, operationTime);
        }

        /// <summary>
        /// Closes the first open detail for the item by setting its return time. It fails if the
        /// item was never given out under this order.
        /// </summary>
        private static void CloseOrderEntry(LeaseOrder order, InventoryBase inventory, DateTime orderTime)
        {
            OrderDetail detail = order.GetFirstOpenedEntry(inventory.Id);
            if (detail == null)
            {
                throw new InvalidOperationException(string.Format(
                    "Запись о выдаче инвентаря {0} (с кодом {1}) не найдена", inventory.Id, inventory.Code));
            }

            // The return must be strictly later than the give-out. For example, an item given out
            // at 10:00 and returned at 10:00 is rejected.
            if (detail.GiveOutTime >= orderTime)
            {
                throw new InvalidOperationException("Дата выдачи больше текущей");
            }

            // A detail with a ReturnTime is no longer open, so GetFirstOpenedEntry will skip it on
            // later calls.
            detail.ReturnTime = orderTime;
        }

        /// <summary>
        /// Chooses the direction from the packet's owner. A packet held by the organisation is
        /// being given out; any other owner means a return, which PacketReturn then requires to be
        /// the client.
        /// </summary>
        private static void ProcessPacket(
            SuperAccount client,
            PacketMove packetMove,
            ProcatService procatService,
            TransactionStack ts,
            DateTime operationTime,
            LeaseOrder order,
            Geography geography,
            SuperAccount discountOwner,
            DeltaContext dc)
        {
            Packet packet = packetMove.Packet;

            var organisation = GetOrganisation(procatService);

            // Compared by reference, matching the object-identity checks in ValidateInputArgs.
            if (organisation == packet.Owner)
            {
                // выдача
                PacketGiveout(client, procatService, packetMove, order, ts, operationTime, geography);
                return;
            }

            PacketReturn(client, procatService, packetMove, order, ts, operationTime, geography, discountOwner, dc);
        }

        /// <summary>
        /// Moves one packet from the organisation to a new client-owned packet stock of the same
        /// category. It opens an order detail, takes a prepay pledge if the packet type needs one,
        /// and builds a PacketDetail for each item in the packet.
        /// </summary>
        private static void PacketGiveout(
            SuperAccount client,
            ProcatService procatService,
            PacketMove packetMove,
            LeaseOrder order,
            TransactionStack ts,
            DateTime operationTime,
            Geography geography)
        {
            Packet packet = packetMove.Packet;
            SuperAccount organization = GetOrganisation(procatService);

            // A fresh stock is created for the client side; its Id is only known later, which is
            // why AddDetailToOrder defers reading it.
            Packet clientPacketStock = Stock.CreateInstance<Packet>();
            clientPacketStock.StockCategory = packet.StockCategory;
            clientPacketStock.Owner = client;

            // Each packet gets its own master transaction, and its packet-to-packet transfer of
            // amount 1 follows right after. CheckForPartialReturn later uses such a
            // packet-to-packet entry as a boundary.
            TransactionController.StartMasterTransaction(ts, procatService, organization, client, geography, operationTime, false, null, null);
            TransactionController.AddToStack(ts, procatService, TransactionType.DoubleSided, packet, clientPacketStock, 1, operationTime, false, true, null, null);

            // The detail is linked to the client packet stock, not the organisation's packet, so a
            // later return finds it by the client packet's id.
            AddDetailToOrder(ts, order, clientPacketStock, operationTime);

            // The pledge is given out against the client packet stock created above.
            GetPacketPrepay(packet, client, clientPacketStock, procatService, operationTime, ts);

            var clientInventories = client.AccountStocks.OfType<InventoryBase>();
            // The client's inventory is collected once before the loop, so items moved in the same
            // loop are not seen again.
            IList<InventoryBase> clientInvents = clientInventories as IList<InventoryBase> ?? clientInventories.ToList();

            // пленки в пакете
            foreach (var invInPacket in packetMove.InventoriesInPacket)
            {
                var newPacketStock = Stock.CreateInstance<PacketDetail>();
                newPacketStock.Amount = 1;
                newPacketStock.Owner = clientPacketStock;
                // Linked items are referenced directly. The others are matched to the client's
                // copy, which the earlier free give-outs of the packet's items should have
                // created.
                if (invInPacket.IsLinked())
                {
                    // связанный инвентарь в деталь пакета кладется не копией, а оригиналом
                    newPacketStock.TargetStock = invInPacket;
                }
                else
                {
                    var reqCat = invInPacket.StockCategory;
                    var reqCode = invInPacket.Code;

                    // The match is by category id and code. SingleOrDefault yields null when
                    // nothing matches and throws when more than one client item matches.
                    var newInventMove = clientInvents.SingleOrDefault(a => a.StockCategory.Id == reqCat.Id && reqCode.Equals(a.Code));

                    // копия
                    newPacketStock.TargetStock = newInventMove;
                }
            }
        }

        /// <summary>
        /// Only packet types that require a prepay take this path. The price is worked out for the
        /// packet's expected time, and a pledge of that amount is recorded against the client
        /// packet.
        /// </summary>
        private static void GetPacketPrepay(
            Packet packet,
            SuperAccount client,
            Packet clientPacketStock,
            ProcatService procatService,
            DateTime operationTime,
            TransactionStack ts)
        {
            if (packet.PacketType.IsPrepayRequired)
            {
                PriceContext pc;
                PriceStack ps;
                SuperAccount organization = GetOrganisation(procatService);
                TariffAndDiscountCalculate(client, packet, out pc, out ps, organization, operationTime, procatService, null);
                GiveOutPacketPledge(procatService, client, clientPacketStock, pc, ps, organization, ts, operationTime);
            }
        }

        /// <summary>
        /// Takes a packet back from the client. It checks ownership, the open order detail and the
        /// money stocks, and refuses a partial return. It then returns the pledge and prices the
        /// rental time from give-out to now, after abonements and discounts. Finally it moves the
        /// packet back to the service point's packet stock and charges the client.
        /// </summary>
        private static void PacketReturn(
            SuperAccount client,
            ProcatService procatService,
            PacketMove packetMove,
            LeaseOrder order,
            TransactionStack ts,
            DateTime operationTime,
            Geography geography,
            SuperAccount discountOwner,
            DeltaContext dc)
        {
            Packet packet = packetMove.Packet;
            // Compared by reference: a packet with the client's id held in another instance is
            // rejected.
            if (packet.Owner != client)
            {
                throw new ValidationException("Неверный владелец пакета");
            }

            // The open detail gives the rental start time; GiveOutTime is used as timeFrom below.
            OrderDetail detail = order.GetFirstOpenedEntry(packet.Id);
            if (detail == null)
            {
                throw new ValidationException("Не найдено записи о выдаче пакета");
            }

            SuperAccount organisation = GetOrganisation(procatService);

            Money clientMoney = client.Money;
            if (clientMoney == null)
            {
                throw new ValidationException("У клиента нет денег");
            }

            Money spMoney = procatService.Money;
            if (spMoney == null)
            {
                throw new ValidationException("У точки обслуживания нет денег");
            }

            // Must run before this packet's own transfer is stacked. The check scans back only to
            // the most recent packet-to-packet transaction, so the returns of the items stacked
            // just before are what it sees.
            CheckForPartialReturn(ts, packet);

            // A new master transaction is opened for each packet return, as in PacketGiveout.
            TransactionController.StartMasterTransaction(ts, procatService, organisation, client, geography, operationTime, false, null, null);

            // The pledge is returned before the rent is priced and paid.
            ReturnPacketPledge(packet, procatService, client, operationTime, organisation, ts);

            DateTime timeFrom = detail.GiveOutTime;
            DateTime timeTo = operationTime;
            Currency currency = clientMoney.Currency;
            decimal payAmount = 0;
            decimal discountAmount = 0;
            Category category = packet.StockCategory;

            TimingScheduleTime? timingScheduleTime;
            AbonementController.CalcActivatedAbonementsResult abonementsResult =
                AbonementController.CalcActivatedAbonements(client, category, timeFrom, timeTo, operationTime, out timingScheduleTime);

            Discount clientDiscount = null;
            Discount spDiscount = null;

            PriceContext pc = InitPriceContextActivity.InitPriceContext(
                client, timeFrom, timeTo, 0, abonementsResult.GoodForMoneyAfterpayment, currency, abonementsResult.PaidTime, true, operationTime);
            pc.TimingScheduleTime = timingScheduleTime;
            PriceStack ps = PriceStack.CreateInstance(false, 0);

            // When abonements cover the whole period, no tariff or discount is calculated, so
            // payAmount stays 0 and only the abonement deductions reach ClientPay.
            if (!abonementsResult.IsFullyPayed)
            {
                TimeTariffActivity.Calculate(client, abonementsResult.GoodForMoneyAfterpayment, currency, timeFrom, timeTo,
                    abonementsResult.PaidTime, out pc, out ps, operationTime, timingScheduleTime, true, null, null);

                // The discount is looked up on discountOwner, not on the client; the price context
                // for the decision uses the packet's category as the good.
                Discount ownerDiscount = discountOwner.FindFirst<Discount>();
                PriceContext discountPc = InitPriceContextActivity.InitPriceContext(
                    client, timeFrom, timeTo, 0, category, currency, abonementsResult.PaidTime, true, operationTime);
                discountPc.TimingScheduleTime = timingScheduleTime;

                DecideClientDiscountResult decideResult = DiscountClientDecideActivity.DecideClientDiscount(
                    null, ownerDiscount, procatService, client, true, discountPc, ps, CheckRightParam.CalculatePrice, payAmount);
                clientDiscount = decideResult.FoundClientDiscount;
                spDiscount = decideResult.FoundSpDiscount;
                discountAmount = decideResult.Amount;
                // payAmount is read after the discount decision, from the same PriceStack the
                // decision was given.
                payAmount = ps.Amount;
            }

            // The bonus delta is carried in the DeltaContext, so several returns in one order add
            // up. For example, a delta of 5 plus 3 bonus to pay here becomes 8 for the next
            // return.
            decimal bonusDelta = dc == null ? 0 : dc.BonusDelta;
            CalculateMixPayResult mixPay = MixPayControllerActivity.CalculateMixPay(
                timeTo, procatService, client, category, payAmount, 0, bonusDelta, null);
            bonusDelta += mixPay.BonusAmountToPay;
            if (dc != null)
            {
                dc.BonusDelta = bonusDelta;
            }

            // The packet goes back into the service point's stock that matches it by primary
            // property; without such a stock the return cannot be booked.
            Packet spPacket = AccountStockHelper.FindAccountStockWithPrimaryProperty<Packet>(procatService, packet, null);
            if (spPacket == null)
            {
                throw new InvalidOperationException(string.Format(
                    "Точка обслуживания не настроена на работу с пакетами {0}", packet.PacketType.Name));
            }

            // This packet-to-packet transfer is the boundary that a later CheckForPartialReturn on
            // the same stack stops at.
            TransactionController.AddToStack(ts, procatService, TransactionType.DoubleSided, packet, spPacket, 1, operationTime, false, true, null, null);

            // The return time is set directly here, without the time-order check used for single
            // items in CloseOrderEntry.
            detail.ReturnTime = operationTime;

            // A shortfall of money is left to the cashier call when the order closes.
            ClientPayActivity.ClientPay(
                ts, operationTime, timeFrom, procatService, client, pc, ps, discountOwner, spDiscount, clientDiscount,
                DiscountSource.Procat, discountAmount, mixPay.CanAddBonus, mixPay.BonusAmountToAdd, mixPay.BonusAmountToPay,
                MoneyNotEnoughPolitics.Forbid, mixPay.MoneyAmountToPay, false, abonementsResult.Substracts, false, 0);
        }

        /// <summary>
        /// Makes sure every item of the packet was returned in the transactions stacked since the
        /// last packet-to-packet transfer. It throws with the missing categories' names if any item
        /// is absent.
        /// </summary>
        private static void CheckForPartialReturn(TransactionStack ts, Packet packetClient)
        {
            var missingDetails = new List<PacketDetail>();

            // The reversed copy lets the scan start from the newest transaction and stop at the
            // first packet-to-packet one.
            List<TransactionInfo> transactions = ts.ToList();
            transactions.Reverse();

            var inventoryTransactions = new List<TransactionInfo>();
            foreach (var transaction in transactions)
            {
                // Transactions stacked before this boundary belong to an earlier packet and are
                // not counted.
                if (transaction.From is Packet && transaction.To is Packet)
                {
                    break;
                }

                inventoryTransactions.Add(transaction);
            }

            foreach (var packetDetail in packetClient.Details)
            {
                PacketDetail pDetailClosure = packetDetail;
                // A detail matches a transaction from its target stock with the same amount. For
                // example, a detail of amount 1 does not match a transaction of amount 2 from that
                // stock.
                TransactionInfo found = inventoryTransactions
                    .Where(entry => entry.From != null && entry.From.Id == pDetailClosure.TargetStock.Id && entry.Amount == pDetailClosure.Amount)
                    .FirstOrDefault();
                if (found == null)
                {
                    missingDetails.Add(packetDetail);
                }
                else
                {
                    // A matched transaction is removed, so two details on the same stock need two
                    // separate transactions.
                    inventoryTransactions.Remove(found);
                }
            }

            // Every missing name is followed by ", ", so the message ends with a trailing
            // separator.
            if (missingDetails.Count > 0)
            {
                var missingNames = new StringBuilder();
                foreach (var missingDetail in missingDetails)
                {
                    var inventory = (InventoryBase)missingDetail.TargetStock;
                    missingNames.Append(inventory.StockCategory.Name);
                    missingNames.Append(", ");
                }

                string missingText = missingNames.ToString();
                string message = string.Format(
                    "Частичная сдача пакета запрещена. Пакет {0}. Не хватает {1}", packetClient.StockCategory.Name, missingText);
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Looks up the pledge taken for this packet. When a pledge detail is found, it moves the
        /// pledge amount from the organisation's money back to the client's money. With no detail,
        /// nothing is transferred.
        /// </summary>
        private static void ReturnPacketPledge(
            Packet packet,
            ServicePoint sp,
            SuperAccount client,
            DateTime operationTime,
            SuperAccount organisation,
            TransactionStack ts)
        {
            PriceContext pc;
            PriceStack ps;
            MoneyPledge pledge;
            MoneyPledgeDetail pledgeDetail;
            decimal pledgeAmount;
            Money organisationMoney = organisation.Money;
            Money clientMoney = client.Money;
            MoneyPledgeReturn.GetPledge(
                ts, sp, organisationMoney, packet, client, operationTime, false, true, out ps, out pc, out pledge, out pledgeDetail, out pledgeAmount);
            if (pledgeDetail != null)
            {
                MoneyTransferActivity.Transfer(
                    sp, typeof(Money), organisationMoney, clientMoney, client, ts, pledgeAmount, operationTime, false, pc, ps, false, false,
                    CheckRightParam.CalculatePrice);
            }
        }

        /// <summary>
        /// Records a pledge of the calculated price ps.Amount against the client's packet stock,
        /// using the organisation's money.
        /// </summary>
        private static void GiveOutPacketPledge(
            ServicePoint sp,
            SuperAccount client,
            Packet clientPacketStock,
            PriceContext pc,
            PriceStack ps,
            SuperAccount organization,
            TransactionStack ts,
            DateTime operationTime)
        {
            MoneyPledge pledge;
            MoneyPledgeDetail pledgeDetail;
            MoneyPledgeGiveOut.GetPledge(
                sp, organization.Money, clientPacketStock, operationTime, ps.Amount, client, ts, ps, pc, out pledge, out pledgeDetail);
        }

        /// <summary>
        /// Prices a packet for its expected rental time, starting at orderTime with no time already
        /// paid, and runs the client discount decision on the result. Callers read the price from
        /// pc and ps.
        /// </summary>
        private static void TariffAndDiscountCalculate(
            SuperAccount client,
            Packet packet,
            out PriceContext pc,
            out PriceStack ps,
            SuperAccount organization,
            DateTime orderTime,
            ProcatService procatService,
            TimingScheduleTime? timingScheduleTime)
        {
            PayMean currency = organization.Money.Currency;
            DateTime timeFrom = orderTime;
            PacketType packetType = packet.PacketType;
            // For example, an order at 10:00 for a packet type with ExpectedTimeMinutes of 90
            // gives a priced window of 10:00 to 11:30.
            DateTime timeTo = timeFrom.AddMinutes(packetType.ExpectedTimeMinutes);
            TimeTariffActivity.Calculate(client, packetType, currency, timeFrom, timeTo, new TimeSpan(), out pc, out ps,
                orderTime, timingScheduleTime, true, null, null);

            Discount clientDiscount = client.FindFirst<Discount>();
            DecideClientDiscountResult decideClientDiscountResult = DiscountClientDecideActivity.DecideClientDiscount(
                null, clientDiscount, procatService, client, true, pc, ps, CheckRightParam.CalculatePrice, 0);
        }

        /// <summary>
        /// Adds an open detail to the order right away, stamped with the give-out time. Its
        /// InventoryId is filled in only when the stack runs its post-transaction actions.
        /// </summary>
        public static void AddDetailToOrder(TransactionStack ts, LeaseOrder order, AccountStock detailTarget, DateTime operationTime)
        {
            OrderDetail newDetail = Stock.CreateInstance<OrderDetail>();

            // ReSharper disable AssignNullToNotNullAttribute
            newDetail.GiveOutTime = operationTime;
            // ReSharper restore AssignNullToNotNullAttribute

            order.Details.Add(newDetail);

            // The target's Id is read when the action runs, not now. This matters for stocks
            // created during the same operation, such as the client packet in PacketGiveout.
            ts.PostTransactionActions.Add(
                () =>
                    {
                        newDetail.InventoryId = detailTarget.Id;
                    });
        }

        /// <summary>
        /// Queues the order's save on the stack; it is written only when the stack runs its
        /// database actions. The operationTime argument is not used in the body.
        /// </summary>
        public static void AddOrderToStack(TransactionStack ts, ServicePoint sp, LeaseOrder order, DateTime operationTime = default(DateTime))
        {
            ts.AdditionalDbActions.Add(db =>
                {
                    var accessor = StockDataAccess<LeaseOrder, OrderAccessor>.CreateInstance();
                    // An order already committed is updated; a new one is inserted.
                    if (order.IsCommitted)
                    {
                        accessor.Update(db, order);
                    }
                    else
                    {
                        accessor.Insert(db, order);
                    }
                });
        }

        /// <summary>
        /// Handles one pending item. An item still owned by the organisation is given out and
        /// recorded on the order. An item owned by the client is returned, and its order entry is
        /// closed. The isFree flag is passed through to pricing.
        /// </summary>
        private static void ProcessPendingInventory(
            bool isFree,
            LeaseOrder order,
            InventoryBase inventory,
            DateTime operationTime,
            TransactionStack ts,
            ProcatService procatService,
            SuperAccount client,
            DeltaContext deltaContext,
            Geography geography,
            SuperAccount discountOwner)
        {
            bool giveInvent = inventory.Owner.Id == client.Id;

            // Exactly one of the two flags must be true. Both are true only if the client and the
            // organisation share an id; both are false if the item has some other owner.
            bool takenInvent = inventory.Owner.Id == procatService.SuperAccount.Id;

            // ReSharper disable RedundantBoolCompare
            if (giveInvent == takenInvent)
                // ReSharper restore RedundantBoolCompare
            {
                // ValidateInputArgs already rejects other owners, so this mainly covers a client
                // whose id equals the organisation's.
                throw new InvalidOperationException("Unknown operation");
            }

            // The give-out must be stacked before AddToOrderObject, which looks for the client's
            // copy of the item.
            if (takenInvent)
            {
                ProcatGiveOutCore.GiveOut(ts, procatService, client, inventory, operationTime, isFree, geography, discountOwner);
                AddToOrderObject(ts, order, client, operationTime, inventory);
            }
            else if (giveInvent)
            {
                // The open detail is fetched before the return, because DoReturn works on it and
                // CloseOrderEntry then closes it.
                OrderDetail orderDetail = GetCurDetail(inventory, order);
                ProcatReturnCore.DoReturn(ts, procatService, client, isFree, operationTime, orderDetail, discountOwner, geography, deltaContext);
                // The same return time closes the detail, and it must be later than the detail's
                // give-out time.
                CloseOrderEntry(order, inventory, operationTime);
            }
        }

        /// <summary>
        /// Returns null for a null item. Otherwise it requires an open detail for that item and
        /// throws when the order has none.
        /// </summary>
        private static OrderDetail GetCurDetail(InventoryBase curInventory, LeaseOrder order)
        {
            OrderDetail curOrderDetail = null;
            if (curInventory != null)
            {
                curOrderDetail = order.GetFirstOpenedEntry(curInventory.Id);
                if (curOrderDetail == null)
                {
                    throw new ValidationException("Инвентари в суперсчёте и в заказе не совпадают");
                }
            }

            return curOrderDetail;
        }

        /// <summary>
        /// Unlike the packet check below, a null collection here would throw; ValidateInputArgs has
        /// already rejected null.
        /// </summary>
        private static bool OrderHasAtLeastOneEntry(ICollection<InventoryBase> orderChanges)
        {
            return orderChanges.Count > 0;
        }

        /// <summary>
        /// A null packet list counts as empty.
        /// </summary>
        private static bool OrderHasAtLeastOnePacketMove(ICollection<PacketMove> packetMoves)
        {
            return packetMoves != null && packetMoves.Count > 0;
        }

        /// <summary>
        /// Runs the whole order step in a fixed order: first validation, then the master
        /// transaction, then loose items, then packets, then reservations. It returns the stack,
        /// creating one if none was given.
        /// </summary>
        private static TransactionStack DoProcessOrder(
            LeaseOrder order,
            DateTime operationTime,
            SuperAccount client,
            TransactionStack ts,
            ProcatService procatService,
            SuperAccount discountOwner,
            List<InventoryBase> pendingChanges,
            List<PacketMove> packetMoves,
            List<ReservationOrder> reservationOrders,
            Geography geography,
            DeltaContext dc)
        {
            // Validation runs before anything touches the stack.
            ValidateInputArgs(client, procatService, order, pendingChanges, discountOwner);

            SuperAccount organisation = GetOrganisation(procatService);

            // With no stack passed in, a new one is created and returned, so callers must use the
            // return value.
            if (ts == null)
            {
                ts = new TransactionStack();
            }

            // No geography is passed for this first master transaction; the packet give-outs and
            // returns open their own with geography.
            TransactionController.StartMasterTransaction(ts, procatService, organisation, client, null, operationTime, false, null, null);

            if (OrderHasAtLeastOneEntry(pendingChanges))
            {
                // Loose pending items are processed as paid (isFree false) and with the
                // DeltaContext.
                IEnumerator<InventoryBase> inventoriesEnumerator = null;
                while (NeedToContinue(pendingChanges, ref inventoriesEnumerator))
                {
                    InventoryBase procatInventory = inventoriesEnumerator == null
                        ? null
                        : inventoriesEnumerator.Current;

                    ProcessPendingInventory(false, order, procatInventory, operationTime, ts,
                        procatService, client, dc, geography, discountOwner);
                }

                // The order is queued for saving only when it had loose items; the packet branch
                // queues it again on its own.
                AddOrderToStack(ts, procatService, order);
            }

            if (OrderHasAtLeastOnePacketMove(packetMoves))
            {
                // For each packet, its items are processed first and the packet itself afterwards.
                // On return, this puts the item returns on the stack before CheckForPartialReturn
                // looks at them.
                IEnumerator<PacketMove> packetMovesEnumerator = null;
                IEnumerator<InventoryBase> inventoriesEnumerator = null;

                // NeedToContinuePacket swaps the inventory enumerator for the current packet's
                // items, so the inner loop walks those items and not pendingChanges.
                while (NeedToContinuePacket(packetMoves, ref inventoriesEnumerator, ref packetMovesEnumerator))
                {
                    // Packet items are moved as free (isFree true) and without the DeltaContext,
                    // since the charge is made for the packet as a whole.
                    while (NeedToContinue(pendingChanges, ref inventoriesEnumerator))
                    {
                        InventoryBase procatInventory = inventoriesEnumerator == null
                            ? null
                            : inventoriesEnumerator.Current;

                        ProcessPendingInventory(true, order, procatInventory, operationTime, ts,
                            procatService, client, null, geography, discountOwner);
                    }

                    var curPacket = GetCurPacket(packetMovesEnumerator);

                    // On give-out, the items moved just above are what PacketGiveout matches by
                    // category and code.
                    ProcessPacket(client, curPacket, procatService, ts, operationTime, order, geography, discountOwner, dc);
                }

                // If both branches ran, the order is queued twice. A save that runs after the
                // insert has set IsCommitted would become an update.
                AddOrderToStack(ts, procatService, order, operationTime);
            }

            // Reservation changes are saved only through the queued database action.
            if (reservationOrders.Count > 0)
            {
                ts.AdditionalDbActions.Add(
                    db =>
                        {
                            var accessor = ReservationOrderAccessor.CreateInstance(db);
                            foreach (var resOrder in reservationOrders)
                            {
                                // When the action runs, each reservation has its storage place set
                                // to 0 and every detail marked as redeemed before it is updated.
                                resOrder.StoragePlaceNumber = 0;
                                foreach (var det in resOrder.Details)
                                {
                                    det.HasBeenRedeemed = true;
                                }

                                accessor.Update(resOrder);
                            }
                        });
            }

            return ts;
        }
        #endregion

        #region entry-point methods

        /// <summary>
        /// Unpacks the current order context and the rental context, then hands off to the private
        /// overload. A null OrderStack in the context leads to a new stack, which is returned.
        /// </summary>
        public static TransactionStack DoProcessOrder(CurrentOrderContext cxt, DeltaContext dc, ProcatContext procatCxt)
        {
            TransactionStack ts = cxt.OrderStack;
            SuperAccount client = cxt.Client;
            DateTime operationTime = cxt.Time;
            List<InventoryBase> pendingChanges = cxt.PendingChanges;
            List<PacketMove> packetMoves = cxt.PendingPacketChanges;
            List<ReservationOrder> reservationOrders = cxt.PendingReservationOrdersChanges;
            ProcatService procatService = cxt.ProcatSp; 
            SuperAccount discountOwner = cxt.DiscountOwner;
            Geography geography = procatCxt.Geography;

            return DoProcessOrder(cxt.Order, operationTime, client, ts, procatService, discountOwner, pendingChanges, packetMoves, reservationOrders, geography, dc);
        }

        /// <summary>
        /// Loads all of the client's orders and returns the first one not closed, or null if every
        /// order is closed or there are none.
        /// </summary>
        public static LeaseOrder FindOpenedOrder(SuperAccount client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            var allOrders = StockDataAccess<LeaseOrder, OrderAccessor>.CreateInstance().SelectAll(client.Id);
            // If several orders are open, the first one in the loaded sequence is returned.
            LeaseOrder retval = allOrders.FirstOrDefault(curOrder => curOrder.IsClosed == false);
            return retval;
        }
        #endregion
    }
}
