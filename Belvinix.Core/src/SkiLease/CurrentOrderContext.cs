/*
 * Tracks one client's lease session. It loads the client's super account, finds the client's open
 * order or builds a new one, and collects pending inventory and packet moves in lists that callers
 * fill. Before saving, CheckChangesAvailable re-reads each moved stock from the database and
 * rejects moves whose owner or amount has changed. ValidateReferences rebinds stale owner
 * references to the current Client and Organisation objects. The ShowOrderPack getter then turns
 * that state into a snapshot: what the client holds loose and in numbered packets, what the
 * organisation holds, and the planned transfers with before and after amounts. Organisation and
 * ProcatSp are read from, and written through to, the shared ProcatContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Composite.Procat;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.SkiLease.Packets;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat.Reservation;


namespace Belvinix.Core.SkiLease
{
    public class CurrentOrderContext
    {
        /// <summary>
        /// Shared context that supplies Organisation and the default service; assigning ProcatSp
        /// writes into it, so the change is seen by anything else using the same context.
        /// </summary>
        private readonly ProcatContext _mainCxt;
        /// <summary>
        /// Loads the super account by key and delegates to the other constructor; if nothing is
        /// found, SetClient throws instead of continuing with a null client.
        /// </summary>
        public CurrentOrderContext(ProcatContext mainCxt, int clientId) : this(mainCxt, StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(clientId))
        {
        }

        public CurrentOrderContext(ProcatContext mainCxt, SuperAccount client)
        {
            _mainCxt = mainCxt;
            // SetClient runs before the pending lists are created and does not use them, so this
            // order is harmless; callers only see the lists once construction ends.
            SetClient(client, true);
            PendingChanges = new List<InventoryBase>();
            PendingPacketChanges = new List<PacketMove>();
            PendingReservationOrdersChanges = new List<ReservationOrder>();
        }

        /// <summary>
        /// Re-reads the account by the current Client.Id and rebuilds Client, Order and ClientMoney
        /// from it; the pending lists are left as they are, so queued moves survive a reload.
        /// </summary>
        public void ReloadClient(bool doAcceptChanges)
        {
            var id = Client.Id;
            var client = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(id);
            SetClient(client, doAcceptChanges);
            
            if (doAcceptChanges)
                Client.AcceptChanges();
        }
        
        /// <summary>
        /// Rejects a missing account, one that is not operatable, and one still in NoLoad state;
        /// each check throws InvalidOperationException before any field is changed.
        /// </summary>
        private void SetClient(SuperAccount client, bool doAcceptChanges)
        {
            if (client == null)
                throw new InvalidOperationException("Клиент больше не существует 1");

            if (!client.IsOperatable)
                throw new InvalidOperationException("Клиент больше не существует 2");

            if (client.LoadState == StockLoadState.NoLoad)
                throw new InvalidOperationException("Суперсчёт клиента не был загружен");

            Client = client;

            // Reuses an already opened order; only when none exists is a fresh LeaseOrder built
            // from the account, and IsCreatingOrder records which case happened.
            Order = ProcessOrder.FindOpenedOrder(Client);
            IsCreatingOrder = false;

            if (Order == null)
            {
                Order = LeaseOrder.ConstructFromClientSA(Client);
                IsCreatingOrder = true;
            }

            if (doAcceptChanges)
                Order.AcceptChanges();

            // Pairs every packet the client holds with each of its details, then keeps details
            // whose target is inventory owned by the organisation; the type test filters out null
            // targets before Owner is read.
            var allPackets = Client.AccountStocks.OfType<Packet>().SelectMany(p => p.Details, (p, d) => new { p, d });
            var packetsFromMe = allPackets.Where(a => a.d.TargetStock is InventoryBase && a.d.TargetStock.Owner.Id == Organisation.Id).Select(a => a.d);
            // Fixes the set of details before the loop replaces their TargetStock, so the filter
            // is not run again against objects that are being changed.
            var me = packetsFromMe.ToList();
            var invAccessor = StockDataAccess<InventoryBase, InventoryBaseAccessor>.CreateInstance();

            foreach (var packetDetail in me)
            {
                // A NoLoad target is only a placeholder carrying an Id; it is swapped for the full
                // inventory record read from the database by that Id.
                if (packetDetail.TargetStock != null && packetDetail.TargetStock.LoadState == StockLoadState.NoLoad)
                {
                    var fakeInv = (InventoryBase) invAccessor.SelectByKey(packetDetail.TargetStock.Id);
                    packetDetail.TargetStock = fakeInv;
                }
            }

            // Both calls walk only the order details not yet returned, and with doAcceptChanges
            // set, mark them as unchanged.
            LoadOrderStocksForSa(Organisation, Order, doAcceptChanges);
            LoadOrderStocksForSa(Client, Order, doAcceptChanges);

            // Taken once per load; it is not refreshed until SetClient runs again.
            ClientMoney = Client.Money;
        }

        /// <summary>
        /// Makes every pending stock and packet point at the current Client or Organisation object,
        /// and moves any other copy held under the same Id to a throwaway account. With
        /// doAcceptChanges set, each touched stock is then marked unchanged.
        /// </summary>
        public void ValidateReferences(bool doAcceptChanges)
        {
            var junkSa = SuperAccount.CreateInstance();
            junkSa.Name = "JUNK!!!";

            // Inventory moved loose and inventory moved inside packets are folded together, so a
            // stock listed several times is handled once.
            var allChanges = PendingChanges.Concat(PendingPacketChanges.SelectMany(a => a.InventoriesInPacket));
            var cumChanges = FoldPendingChanges(allChanges);
            foreach (var invMove in cumChanges.Keys)
            {
                    // Ownership is compared by Id, so a stock whose Owner is another object for
                    // the same account still matches and gets rebound; stocks owned by any other
                    // account are left untouched.
                    if (invMove.Owner.Id == Organisation.Id)
                        AssertNewStock(invMove, Organisation, junkSa);
                    else if (invMove.Owner.Id == Client.Id)
                        AssertNewStock(invMove, Client, junkSa);

                if (doAcceptChanges)
                    invMove.AcceptChanges();
            }

            // The packets themselves get the same rebinding as the inventory they carry.
            foreach (var packetMove in PendingPacketChanges)
            {
                var packet = packetMove.Packet;
                if (packet.Owner.Id == Organisation.Id)
                    AssertNewStock(packet, Organisation, junkSa);
                else if (packet.Owner.Id == Client.Id)
                    AssertNewStock(packet, Client, junkSa);

                if (doAcceptChanges)
                    packet.AcceptChanges();
            }

            // The order is checked only after rebinding; it must exist and belong to the current
            // client, otherwise InvalidOperationException is thrown before GetStocksFromSA is
            // called.
            var order = Order;
            if (order == null)
                throw new InvalidOperationException("Заказ клиента не найден");
            if (order.SuperAccountId != Client.Id)
                throw new InvalidOperationException("Царя то подменили! Тьфу, заказ от другого клиента!");

            ProcatSp.GetStocksFromSA();
        }

        /// <summary>
        /// Returns at once when the stock already references this exact owner object (a reference
        /// comparison). Otherwise any stock the owner holds with the same Id is handed to the junk
        /// account, and the given stock is assigned to the owner in its place.
        /// </summary>
        private static void AssertNewStock(AccountStock stock, SuperAccount owner, SuperAccount sa4Junk)
        {
            if (stock.Owner == owner)
                return;

            var actualOwnerStock = owner.FindAccountStock(stock.Id);
            if (actualOwnerStock != null)
                actualOwnerStock.Owner = sa4Junk;
            stock.Owner = owner;
        }

        /// <summary>
        /// Re-reads each distinct pending stock from the database. A single Inventory must still
        /// have the same owner Id. An InventoryGroup must have the same owner and a fresh Amount
        /// covering how many times it appears. Example: a group queued twice loose and once in a
        /// packet folds to 3, so a fresh Amount of 2 throws.
        /// </summary>
        internal void CheckChangesAvailable()
        {
            var invAccessor = StockDataAccess<InventoryBase, InventoryBaseAccessor>.CreateInstance();

            var allChanges = PendingChanges.Concat(PendingPacketChanges.SelectMany(a => a.InventoriesInPacket));
            var cumChanges = FoldPendingChanges(allChanges);
            foreach (var kvp in cumChanges)
            {
                var freshStock = (InventoryBase) invAccessor.SelectByKey(kvp.Key.Id);
                // Only Inventory and InventoryGroup are checked; other inventory kinds pass
                // through without any test.
                var freshInv = freshStock as Inventory;
                if (freshInv != null && freshInv.Owner.Id != kvp.Key.Owner.Id)
                    throw new InvalidOperationException("Инвентарь с кодом " + freshInv.Code +
                                                        " был выдан(сдан) с другого рабочего места. Уберите его из заказа.");

                var freshGroup = freshStock as InventoryGroup;
                if (freshGroup != null)
                {
                    if(kvp.Key.Owner.Id != freshGroup.Owner.Id)
                        ThrowInvalidOwnerErrorHelper((InventoryGroup) kvp.Key, freshGroup);

                    AssertChangeAmount(freshStock, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Counts how often each stock occurs, keyed by the stock's own equality. Example: [A, B,
        /// A] gives {A: 2, B: 1}; an empty source gives an empty dictionary.
        /// </summary>
        public static Dictionary<AccountStock, int> FoldPendingChanges(IEnumerable<AccountStock> source)
        {
            var cumChanges = new Dictionary<AccountStock, int>();
            foreach (var move in source)
            {
                if (cumChanges.ContainsKey(move))
                    cumChanges[move] += 1;
                else
                    cumChanges[move] = 1;
            }

            return cumChanges;
        }

        /// <summary>
        /// Reuses the AccountStock fold and casts the keys back; the cast holds because every key
        /// came from the InventoryBase source.
        /// </summary>
        public static Dictionary<InventoryBase, int> FoldPendingChanges(IEnumerable<InventoryBase> source)
        {
            var cumChanges = FoldPendingChanges((IEnumerable<AccountStock>) source);
            return cumChanges.ToDictionary(a => (InventoryBase) a.Key, a => a.Value);
        }

        /// <summary>
        /// Builds the message from the stale group, its owner and owner Id, and the owner Id found
        /// in the fresh record, then always throws.
        /// </summary>
        public static void ThrowInvalidOwnerErrorHelper(InventoryGroup oldInv, InventoryGroup freshInv)
        {
            var s = string.Format("Инвентарь {0} не найден у его владельца {1}({2}) (но найден у владельца №{3})",
                                        oldInv,
                                        oldInv.Owner,
                                        oldInv.Owner.Id,
                                        freshInv.Owner.Id);
            throw new InvalidOperationException(s);
        }

        /// <summary>
        /// An equal amount is enough. Example: Amount 2 with 2 needed passes, while 3 needed throws
        /// with both numbers in the message.
        /// </summary>
        public static void AssertChangeAmount(IAccounting changeSrc, decimal changeAmount)
        {
            if (changeSrc.Amount >= changeAmount)
                return;

            string err = string.Format(
                    "Не хватает инвентаря {0} для выполнения заказа. Надо {1}, а есть только {2}. Вероятно, инвентарь был выдан\\возвращён с другого рабочего места",
                    changeSrc,
                    changeAmount,
                    changeSrc.Amount);
            throw new InvalidOperationException(err);
        }

        /// <summary>
        /// Keeps only details with no ReturnTime, that is, items still out on lease.
        /// </summary>
        private static void LoadOrderStocksForSa(SuperAccount sa, LeaseOrder order, bool doAcceptChanges)
        {
            LoadOrderStocksForSa(sa, order.Details.Where(a => (a.ReturnTime == null)), doAcceptChanges);
        }

        /// <summary>
        /// With doAcceptChanges false the loop has no effect; otherwise only details that are
        /// EditableObject instances are accepted.
        /// </summary>
        private static void LoadOrderStocksForSa(SuperAccount sa, IEnumerable<OrderDetail> source, bool doAcceptChanges)
        {
            foreach (var orderDetail in source)
            {
                if (doAcceptChanges)
                {
                    var found1 = orderDetail as EditableObject;
                    if (found1 != null)
                        found1.AcceptChanges();
                }
            }
        }

        public SuperAccount Client { get; private set; }
        /// <summary>
        /// Timestamp passed to ClientDesc; nothing in this class assigns it.
        /// </summary>
        public DateTime Time { get; set; }
        public LeaseOrder Order { get; private set; }
        public Money ClientMoney { get; private set; }
        public SuperAccount Organisation { get { return _mainCxt.Organisation; } }

        public ProcatService ProcatSp
        {
            get { return (_mainCxt.DefaultSp); }
            set { _mainCxt.DefaultSp = value; }
        }

        /// <summary>
        /// Inventory the caller queues for moving; one entry is added per unit, so repeats become
        /// the quantity when folded.
        /// </summary>
        public List<InventoryBase> PendingChanges { get; private set; }
        /// <summary>
        /// Packet moves queued by the caller; their InventoriesInPacket are counted alongside
        /// PendingChanges when checking and validating.
        /// </summary>
        public List<PacketMove> PendingPacketChanges { get; private set; }
        public List<ReservationOrder> PendingReservationOrdersChanges { get; private set;}



        public bool IsCreatingOrder { get; private set; }

        public bool WasAutoStoredPledgeGet { get; set; }

        /// <summary>
        /// Rebuilt on every read. The order matters: PacketsAtClient numbers the packets and
        /// removes packed quantities from clientInvQty through ref, so InventoriesAtClient then
        /// lists only loose items. Example: client holds 5 of a code and a packet holds 2, so the
        /// loose list shows 3. PacketTransfers and CalculateAmountAfter then write the after
        /// amounts into the lists built here.
        /// </summary>
        public ShowOrderPack ShowOrderPack
        {
            get
            {
                var clientInvQty = GetInvQtyAtClient(Client);
                var clientPacketsDesc = PacketsAtClient(Client, ref clientInvQty);

                var orgInventories = InventoriesAtOrg(Organisation);
                var clientInventories = InventoriesAtClient(ref clientInvQty);

                var inventoryTransfers = InventoryTransfers();

                var packetTransfers = PacketTransfers(clientPacketsDesc);
                CalculateAmountAfter(clientPacketsDesc, clientInventories, inventoryTransfers);

                var packsp = new ShowOrderPack
                {
                    AtClient = clientInventories,
                    AtOrg = orgInventories,

                    PacketAtClient = clientPacketsDesc,
                    PlannedTransfers = inventoryTransfers,
                    PlannedPacketTransfers = packetTransfers,

                    ClientId = Client.Id
                };

                return packsp;
            }
        }

        /// <summary>
        /// Sums Amount per inventory key; stocks that compare equal end up merged into one entry.
        /// </summary>
        public static Dictionary<InventoryBase, decimal> GetInvQtyAtClient(SuperAccount client)
        {
            var invQtyAtClient = new Dictionary<InventoryBase, decimal>();
            var invsAtClient = client.AccountStocks.OfType<InventoryBase>();
            foreach (var invAtClient in invsAtClient)
            {
                if (invQtyAtClient.ContainsKey(invAtClient))
                {
                    invQtyAtClient[invAtClient] += invAtClient.Amount;
                }
                else
                {
                    invQtyAtClient.Add(invAtClient, invAtClient.Amount);
                }
            }

            return invQtyAtClient;
        }

        /// <summary>
        /// The dictionary is only read here; entries with a zero amount are skipped, so fully
        /// packed items do not appear as loose.
        /// </summary>
        public static List<InventoryDesc> InventoriesAtClient(ref Dictionary<InventoryBase, decimal> invQtyAtClient)
        {
            var inventoryList = new List<InventoryDesc>();

            foreach (var entry in invQtyAtClient)
            {
                var inv = entry.Key;
                var amount = entry.Value;
                if (amount == 0)
                    continue;
                var invDesc = InventoryDesc.FromInventory(inv);
                invDesc.Amount = amount;
                inventoryList.Add(invDesc);
            }

            return inventoryList;
        }

        /// <summary>
        /// Lists only InventoryGroup stocks of the organisation, with the amounts FromInventory
        /// reads; single Inventory items are not included.
        /// </summary>
        private List<InventoryDesc> InventoriesAtOrg(SuperAccount orgSa)
        {
            var inventoryList = new List<InventoryDesc>();
            foreach (AccountStock stock in orgSa.AccountStocks)
            {
                var inv = stock as InventoryGroup;
                if (inv != null)
                {
                    var invDesc = InventoryDesc.FromInventory(inv);
                    inventoryList.Add(invDesc);
                }
            }

            return inventoryList;
        }

        /// <summary>
        /// Numbers the client's packets per packet type in account order, starting at 1, and writes
        /// the number onto each Packet. Example: types T1, T1, T2 get 1, 2, 1. Packets with zero
        /// Amount are skipped and take no number.
        /// </summary>
        public static List<PacketDesc> PacketsAtClient(SuperAccount clientSa, ref Dictionary<InventoryBase, decimal> invQtyAtClient)
        {
            var pancketsDescList = new List<PacketDesc>();
            var packs = clientSa.AccountStocks.Where(a => a is Packet);

            // Keyed by packet type Id; holds the last number given in that type.
            var lastPackestNumbers = new Dictionary<int, decimal>();//CategId, HighsPacketNumber

            foreach (AccountStock stock in packs)
            {
                var pack = stock as Packet;
                if (decimal.Zero == pack.Amount)
                    continue;

                var categoryId = pack.PacketType.Id;
                if (lastPackestNumbers.ContainsKey(categoryId))
                    pack.Number = ++lastPackestNumbers[categoryId];
                else
                {
                    pack.Number = 1;
                    lastPackestNumbers.Add(categoryId, 1);
                }

                var packDesc = PacketDesc.FromPacket(pack);
                packDesc.AmountAfter = 1m;

                foreach (PacketDetail detail in pack.Details)
                {
                    // A NoLoad target is resolved from the packet owner's own stocks by Id, then
                    // marked Full and accepted so the swap is not left as an unsaved change. If no
                    // stock is found, the detail keeps its placeholder and the type test below
                    // skips it.
                    if (detail.TargetStock != null && detail.TargetStock.LoadState == StockLoadState.NoLoad)
                    {
                        var tsId = detail.TargetStock.Id;
                        var invs = (from AccountStock a in pack.Owner.AccountStocks where a.Id == tsId select a).FirstOrDefault();
                        if (invs != null)
                        {
                            detail.TargetStock = invs;
                            detail.TargetStock.LoadState = StockLoadState.Full;
                            detail.AcceptChanges();
                        }

                    }
                    var invStock = detail.TargetStock as InventoryBase;
                    if (invStock != null)
                    {
                        var inventoryDesc = InventoryDesc.FromInventory(invStock);
                        var ammount = detail.Amount;
                        inventoryDesc.Amount = ammount;
                        inventoryDesc.AmountAfter = ammount;
                        packDesc.Details.Add(inventoryDesc);

                        // A new dictionary is built because the one being enumerated cannot be
                        // changed. Entries matching the packed item's category name and code are
                        // reduced by the packed amount and dropped once they reach zero or below.
                        // Example: 5 held and 2 packed leaves 3, while 5 packed removes the entry.
                        var newInvQtyAtClient = new Dictionary<InventoryBase, decimal>();
                        foreach (var kvpInClient in invQtyAtClient)
                        {
                            var inv = kvpInClient.Key;
                            var qty = kvpInClient.Value;

                            if (inv.ProcatCategory.Name == inventoryDesc.Category && inv.Code == inventoryDesc.Code)
                            {
                                var newQty = qty - inventoryDesc.Amount;
                                if (newQty > decimal.Zero)
                                    newInvQtyAtClient.Add(inv, newQty);
                            }
                            else
                                newInvQtyAtClient.Add(inv, qty);
                        }
                        invQtyAtClient = newInvQtyAtClient;
                    }
                }

                // Merges details that share a code into the first one, so a packet shows one line
                // per code. Example: two lines of code K with 1 and 2 become a single line of 3;
                // the emptied lines are then removed by the zero-amount filter.
                var x = packDesc.Details.GroupBy(r => r.Code).Select(g => new { Code = g.Key, Count = g.Count() }).Where(a => a.Count > 1);
                foreach (var entry in x)
                {
                    var duplications = packDesc.Details.Where(detail => detail.Code.Equals(entry.Code, StringComparison.CurrentCultureIgnoreCase)).ToList();
                    var first = duplications.First();
                    foreach (var inventoryDesc in duplications)
                    {
                        if (inventoryDesc == first)
                            continue;
                        first.Amount += inventoryDesc.Amount;
                        first.AmountAfter += inventoryDesc.AmountAfter;

                        inventoryDesc.Amount = decimal.Zero;
                        inventoryDesc.AmountAfter = decimal.Zero;
                    }

                    // Also drops any detail whose amount was already zero, not only the merged
                    // duplicates.
                    packDesc.Details.RemoveAll(a => a.Amount == decimal.Zero);
                }

                pancketsDescList.Add(packDesc);
            }
            return pancketsDescList;
        }

        /// <summary>
        /// Builds transfers from loose pending moves only; inventory moved inside packets is
        /// handled by PacketTransfers. A group's fold count becomes the transfer quantity, while a
        /// single Inventory yields one transfer whatever its count.
        /// </summary>
        private List<InventoryTransfer> InventoryTransfers()
        {
            var transfers = new List<InventoryTransfer>();
            var cumChanges = FoldPendingChanges(PendingChanges);
            foreach (var entry in cumChanges)
            {
                var invMove = entry.Key;
                var quantity = entry.Value;
                if (invMove is InventoryGroup)
                {
                    var invGroupMove = (InventoryGroup)invMove;
                    SuperAccount orgSa;
                    // The account searched for a matching group is picked by the moved group's
                    // owner type; any other account type throws.
                    switch (invGroupMove.Owner.Type)
                    {
                        case SuperAccountType.Org:
                            orgSa = Organisation;
                            break;
                        case SuperAccountType.Client:
                            orgSa = Client;
                            break;
                        default:
                            throw new Exception("тип суперсчёта не поддерживается");
                    }
                    var existingInv = (InventoryGroup)InventoryBase.GetCompatibleInventory(invGroupMove, orgSa.AccountStocks);

                    // When the chosen account has no compatible group, a new one is made and the
                    // account's fields are copied onto its Owner with BLToolkit's
                    // Map.ObjectToObject.
                    if (existingInv == null)
                    {
                        existingInv = InventoryGroup.CreateCompatitableGroup(invGroupMove);
                        Map.ObjectToObject(orgSa, existingInv.Owner);
                    }

                    var transfer = InventoryTransfer.CreateGroupTransfer(invGroupMove, existingInv, quantity);

                    transfers.Add(transfer);
                }
                else
                {
                    if (invMove is Inventory)
                        transfers.Add(InventoryTransfer.CreateTransfer((Inventory)invMove));
                    else
                        throw new Exception("Тип инвентаря не поддерживается");
                }

            }

            return transfers;
        }

        /// <summary>
        /// Builds one transfer per packet move. A packet owned by the client is a return and is
        /// matched to one of the client's numbered packets; any other packet is an issue and gets
        /// the next free number. Per-item quantities come from counting InventoriesInPacket.
        /// </summary>
        private List<PacketTransfer> PacketTransfers(List<PacketDesc> clientPacketsDesc)
        {
            var packetTransferList = new List<PacketTransfer>();
            foreach (var move in PendingPacketChanges)
            {
                var detailsInPacket = new Dictionary<InventoryBase, decimal>();
                foreach (var invInPacket in move.InventoriesInPacket)
                {
                    if (detailsInPacket.ContainsKey(invInPacket))
                        detailsInPacket[invInPacket]++;
                    else
                        detailsInPacket[invInPacket] = 1;
                }

                var packetTransfer = new PacketTransfer()
                {
                    AmountTransfer = 1,
                    Packet = PacketDesc.FromPacket(move.Packet)
                };
                var categoryId = move.Packet.PacketType.Id;
                if (move.Packet.Owner.Id == Client.Id)
                {
                    packetTransfer.IsReturn = true;
                    packetTransfer.AmountClient = 1;
                    packetTransfer.IdClientStock = move.Packet.Id;

                    // Return details come from the packet's own contents, one per code. Codes not
                    // being returned get amount 0 and IsReal false, so the whole packet content is
                    // still shown.
                    foreach (PacketDetail detail in move.Packet.Details)
                    {
                        var inv = detail.TargetStock as InventoryBase;
                        if (inv == null) continue;
                        var code = inv.Code;
                        if (packetTransfer.Details.Count(a => a.Inventory.Code.Equals(code)) != 0) continue;

                        decimal amountToTransfer;
                        amountToTransfer = default(decimal);
                        if (detailsInPacket.ContainsKey(inv))
                            amountToTransfer = detailsInPacket[inv];

                        var inventoryDesc = InventoryDesc.FromInventory(inv);
                        var packetDetailTransfer = new PacketDetailTransfer(inventoryDesc)
                        {
                            IsReturn = true,
                            AmountTransfer = amountToTransfer,
                            IsReal = amountToTransfer > decimal.Zero
                        };
                        packetTransfer.Details.Add(packetDetailTransfer);
                    }

                    // Picks a client packet of the same type for this return. A packet is a
                    // candidate when the codes it shares with the return cover every real detail
                    // and at least match the best count so far. Among candidates whose numbers
                    // earlier transfers did not take, the highest number wins. Example: packets 1
                    // and 2 both match, so 2 is picked, or 1 if an earlier return already took 2.
                    // With no candidate, the number stays 0.
                    var libs = clientPacketsDesc.Where(a => a.CategoryId == categoryId); //All libs
                    var localLibNumbers = packetTransferList.Where(a => a.Packet.CategoryId == categoryId).Select(a => a.Packet.Number).ToList();
                    decimal globalLibNumber = default(decimal);

                    int square = 0;
                    foreach (var lib in libs)
                    {
                        var condidateForPick = false;

                        var commonDetails = new Dictionary<string, decimal>();

                        //Собираем статистику по тому какой трансфер выбрал
                        foreach (var detail in packetTransfer.Details)
                        {
                            var code = detail.Inventory.Code;
                            var value = detail.AmountTransfer;
                            //Считает по колличеству уникалььных записей
                            if (commonDetails.ContainsKey(code))
                                commonDetails[code] += value;
                            else
                                commonDetails.Add(code, value);
                        }

                        // Counts codes present both in the return and in this client packet;
                        // PacketsAtClient already merged duplicate codes, so each shared code
                        // counts once.
                        var d = commonDetails.Join(lib.Details, a => a.Key, b => b.Code, (a, b) => a.Key);
                        var top = d.Count();

                        if (top >= packetTransfer.Details.Where(a => a.IsReal).Count() && top >= square)
                        {
                            condidateForPick = true;
                            square = top;
                        }


                        if (!localLibNumbers.Contains(lib.Number) && lib.Number > globalLibNumber && condidateForPick)
                        {
                            globalLibNumber = lib.Number;
                            localLibNumbers.Add(globalLibNumber);
                        }
                    }

                    packetTransfer.Packet.Number = globalLibNumber;
                    //Если колличество пакетов в выдаче = 1, то считаем учтено все полностью на клиенте
                    var residue = clientPacketsDesc.Where(a => a.Category == packetTransfer.Packet.Category).Where(a => a.Number == packetTransfer.Packet.Number).ToList();
                    if (residue.Count == 1)
                    {
                        var singlePacket = residue.Single();
                        singlePacket.AmountAfter = 0m;

                        foreach (var item in singlePacket.Details)
                        {
                            var code = item.Code;

                            var singleItem = packetTransfer.Details.Where(a => a.IsReal).Where(a => a.Inventory.Code.Equals(code)).SingleOrDefault();
                            if (singleItem == null)
                                continue;
                            var calculate = item.Amount - singleItem.AmountTransfer;

                            item.AmountAfter = calculate;
                            singleItem.AmountClientAfter = calculate;
                        }
                    }
                }
                else
                {
                    packetTransfer.IsReturn = false;
                    packetTransfer.AmountOrg = 1;
                    packetTransfer.IdOrgStock = move.Packet.Id;

                    // Issue details come straight from the counted contents; AmountOrg is the
                    // inventory's current Amount, and the client side starts at zero.
                    foreach (var kvp in detailsInPacket)
                    {
                        var inventory = kvp.Key;
                        var dQuantityInPacket = kvp.Value;

                        var inventoryInOrg = inventory.Amount;
                        var inventoryDesc = InventoryDesc.FromInventory(inventory);
                        var packetDetailTransfer = new PacketDetailTransfer(inventoryDesc)
                        {
                            IsReal = true,
                            AmountTransfer = dQuantityInPacket,
                            AmountOrg = inventoryInOrg,
                            AmountClient = decimal.Zero
                        };
                        packetTransfer.Details.Add(packetDetailTransfer);
                    }

                    // An issued packet gets the next number in its type: after the highest number
                    // given by earlier issues in this list, or after the client's highest number
                    // when none exists. Example: client holds 1 and 2, so the first issue gets 3
                    // and a second issue in the same call gets 4.
                    decimal higherNumberAtTransfers, higherNumberAtClient;
                    higherNumberAtTransfers = default(decimal);
                    foreach (var pack in packetTransferList)
                    {
                        if (!pack.IsReturn)
                        {
                            var givenPacketDesc = pack.Packet;
                            if (givenPacketDesc.CategoryId == categoryId && givenPacketDesc.Number > higherNumberAtTransfers)
                                higherNumberAtTransfers = givenPacketDesc.Number;
                        }
                    }
                    higherNumberAtClient = default(decimal);
                    foreach (var cp in clientPacketsDesc)
                    {
                        if (cp.CategoryId == categoryId && cp.Number > higherNumberAtClient)
                            higherNumberAtClient = cp.Number;
                    }

                    if (higherNumberAtTransfers == 0)
                        packetTransfer.Packet.Number = higherNumberAtClient + 1;
                    else
                        packetTransfer.Packet.Number = higherNumberAtTransfers + 1;
                }

                packetTransferList.Add(packetTransfer);
            }

            return packetTransferList;
        }

        /// <summary>
        /// Works out after amounts per code. Loose client amounts are the start; issues add and
        /// returns subtract. Example: 3 loose of a code with 1 returned gives an AmountAfter of 2.
        /// Each transfer's AmountClient is then reduced by what the client holds of that code
        /// inside packets.
        /// </summary>
        private static void CalculateAmountAfter(IEnumerable<PacketDesc> clientPacketsDesc,
            List<InventoryDesc> atClient, List<InventoryTransfer> inventoryTransfers)
        {
            var diffByCodes = new Dictionary<string, decimal>();

            Dictionary<string, decimal> dictFromClient;
            foreach (var desc in atClient)
            {
                var code = desc.Code;
                if (diffByCodes.ContainsKey(code))
                    diffByCodes[code] += desc.Amount;
                else
                    diffByCodes.Add(code, desc.Amount);
            }
            foreach (var transfer in inventoryTransfers)
            {
                var code = transfer.Inventory.Code;
                var plus = transfer.IsReturn ? -transfer.AmountTransfer : transfer.AmountTransfer;
                if (diffByCodes.ContainsKey(code))
                    diffByCodes[code] += plus;
                else
                    diffByCodes.Add(code, plus);
            }

            dictFromClient = new Dictionary<string, decimal>();
            foreach (var packetDescription in clientPacketsDesc)
            {
                foreach (var invDet in packetDescription.Details)
                {
                    if (dictFromClient.ContainsKey(invDet.Code))
                        dictFromClient[invDet.Code] += invDet.Amount;
                    else
                        dictFromClient.Add(invDet.Code, invDet.Amount);
                }
            }

            foreach (var inventoryDesc in atClient)
            {
                // Every code in atClient was added to diffByCodes in the first loop, so this
                // lookup cannot miss.
                inventoryDesc.AmountAfter = diffByCodes[inventoryDesc.Code];
            }
            foreach (var inventoryTransfer in inventoryTransfers)
            {
                if (dictFromClient.ContainsKey(inventoryTransfer.Inventory.Code))
                    inventoryTransfer.AmountClient -= dictFromClient[inventoryTransfer.Inventory.Code];
            }
        }

        public ClientDesc ClientDesc
        {
            get
            {
                // Built from Client and the Time property on each read.
                return ClientDesc.CreateFromClientSaHelper(Client, Time);
            }
        }

        private SuperAccount _discountOwner;
        public SuperAccount DiscountOwner
        {
            get
            {
                // Falls back to Client while no other owner has been assigned; setting null
                // restores that fallback.
                return _discountOwner ?? Client;
            }
            set
            {
                _discountOwner = value;
            }
        }

        public TransactionStack OrderStack { get; set; }

        public bool WasCashierCall { get; set; }
    }
}
