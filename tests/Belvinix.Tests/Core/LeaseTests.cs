using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Core.SkiLease;
using Belvinix.Core.SkiLease.ByCodeSelectors;
using Belvinix.Tests.DataAccess;
using Xunit;

namespace Belvinix.Tests.Core
{
    /// <summary>Ski rental: the codes the operator scans go into ProcatMainLogicCode, whose state machine works them on its
    /// own thread; StupidSync waits until it is idle again.</summary>
    [Collection("Core")]
    public class LeaseTests : IDisposable
    {
        /// <summary>The rental desk around the logic: the scanner in, the screen out.</summary>
        class Desk : IProcatMainLogicInput, IProcatMainLogicOutput
        {
            public event EventHandler<ExternalStringEventArgs> CodeInput;
            public readonly List<string> Shown = new List<string>();
            public readonly List<decimal> CashierCalls = new List<decimal>();
            public void Scan(Guid id, string code) { CodeInput(this, new ExternalStringEventArgs(id, code)); }
            public void CommandShowMessage(Guid instanceId, MainLogicMessage message) { Shown.Add(message.Message); }
            public void CommandShowInventoryInfo(Guid instanceId, InventoryDesc inventory) { Shown.Add(inventory.ToString()); }
            public void CommandShowClientInfo(Guid instanceId, ClientDesc client) { }
            public void CommandShowServicePointInfo(Guid instanceId, int spId) { }
            public void CommandShowOrder(Guid instanceId, ShowOrderPack orderPack) { }
            public void CommandPrintContract(Guid instanceId, ClientDesc client) { }
            public void CommandHideOrder(Guid instanceId) { }
            public void CommandShowAutohirizedContext(Guid instanceId, string procatServiceName) { }
            public void CommandCallCashier(Guid instanceId, int clientId, int currencyId, decimal amount, bool clientHasMoneyForPledge) { CashierCalls.Add(amount); }
            public void CommandPrintPays(Guid instanceId, ClientPayData data) { }
        }

        /// <summary>The desk's clock: now, unless a test turns it back.</summary>
        class Clock : ITimeService
        {
            public DateTime? Time;
            public DateTime GetTime() { return Time ?? DateTimeExtensions.LocalNow; }
        }

        readonly ProcatService _point;
        readonly Inventory _skis;
        readonly Desk _desk = new Desk();
        readonly Clock _clock = new Clock();
        readonly ProcatMainLogicCode _logic;
        readonly StupidSync _sync = new StupidSync();

        public LeaseTests()
        {
            var category = CoreDb.Category<ProcatCategory>("Лыжи");
            CoreDb.Tariff(category, 300m);
            _point = CoreDb.Point(ProcatServiceAccessor.CreateInstance(), "Прокат", CoreDb.Currency, category);
            _skis = Stock.CreateInstance<Inventory>();
            _skis.Code = AccessDb.NewCode();
            _skis.Name = "Лыжи 170";
            _skis.ProcatCategory = category;
            _skis.Owner = _point.SuperAccount;
            _skis.InventorizationNumber = 170;
            InventoryController.InventoryAdd(_point, _skis, null);

            var services = new ProcatServiceProvider();
            services.AddService<IProcatMainLogicInput>(_desk);
            services.AddService<IProcatMainLogicOutput>(_desk);
            services.AddService<ITimeService>(_clock);
            _logic = new ProcatMainLogicCode(services);
            _sync.Add(_logic);
            _logic.Initialize(_point.SuperAccount.Id, _point.Code, 0);
            _logic.Start();
            _sync.AssertIdle(_logic.InstanceId);
        }

        public void Dispose()
        {
            _logic.Stop();
        }

        string Client(decimal money)
        {
            var code = AccessDb.NewCode();
            CoreDb.Client(_point, CoreDb.Category<CardMediaType>("Карта"), code, money);
            return code;
        }

        /// <summary>The codes one after another, each worked out before the next is scanned.</summary>
        void Scan(params string[] codes)
        {
            foreach (var code in codes)
            {
                _desk.Scan(_logic.InstanceId, code);
                _sync.AssertIdle(_logic.InstanceId);
            }
        }

        int SkisOwner()
        {
            return InventoryBaseAccessor.CreateInstance().SelectIndividualByCode(_skis.Code).Owner.Id;
        }

        static decimal Money(string card)
        {
            return SuperAccountAccessor.CreateInstance().GetClient(card).AccountStocks.OfType<Money>().Sum(m => m.Amount);
        }

        /// <summary>With automatic pledges the give-out stores the client's pledge; the return 45 minutes later closes the item's
        /// order detail, so the order is closed and the pledge given back, and moves the 45 minutes of the flat tariff.</summary>
        [Fact]
        public void SkisAreGivenOutAndTakenBackForTheTariff()
        {
            _logic.StoredPledgesAccess = StoredPledgesWorkAccess.Auto;
            var card = Client(1000m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(card);

            // client's card opens the order, the item goes into it, the operator's code closes it
            _clock.Time = DateTimeExtensions.LocalNow.AddMinutes(-45);
            Scan(card, _skis.Code, _point.Code);
            _clock.Time = null;
            Assert.Equal(client.Id, SkisOwner());
            Assert.Equal(1000m, Money(card));
            Assert.NotNull(StoredPledgeController.GetActive(client));

            Scan(card, _skis.Code, _point.Code);
            Assert.Equal(_point.SuperAccount.Id, SkisOwner());
            Assert.Equal(700m, Money(card));
            Assert.Equal(45m, SuperAccountAccessor.CreateInstance().SelectByKey(client.Id).AccountStocks.OfType<ProcatCategoryStock>().Sum(s => s.Amount));
            Assert.NotNull(Assert.Single(OrderAccessor.DetailAccessor.CreateInstance().SelectDetailsForClient(client.Id)).ReturnTime);
            Assert.Null(StoredPledgeController.GetActive(client));
        }

        /// <summary>A scanner's line end after a code is no part of it: the skis go out on such codes.</summary>
        [Fact]
        public void CodesScannedWithALineEndAreRead()
        {
            var card = Client(1000m);
            Scan(card + "\r\n", _skis.Code + "\r\n", _point.Code + "\r\n");
            Assert.Equal(SuperAccountAccessor.CreateInstance().GetClient(card).Id, SkisOwner());
        }

        /// <summary>
        /// A return that the client's deposit does not cover (100 for the tariff's 300) calls the cashier for the shortfall and
        /// waits for him; after his top-up he allows the order, which closes with the skis back and the tariff paid.
        /// </summary>
        [Fact]
        public void ShortReturnCallsTheCashierAndClosesAfterHisTopUp()
        {
            _logic.IsCashierWaitingAllowed = true;
            var card = Client(100m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(card);
            Scan(card, _skis.Code, _point.Code);

            Scan(card, _skis.Code, _point.Code);
            Assert.Equal(new[] { 200m }, _desk.CashierCalls);
            Assert.Equal(client.Id, SkisOwner());

            new SellActionsControllerBase().SellMoney(200m, _point, client);
            Scan(ProcatMainLogicCode.CommandCashierAllow);
            Assert.Equal(_point.SuperAccount.Id, SkisOwner());
            Assert.Equal(0m, Money(card));
            Assert.NotNull(Assert.Single(OrderAccessor.DetailAccessor.CreateInstance().SelectDetailsForClient(client.Id)).ReturnTime);
        }

        /// <summary>
        /// A packet of skis and boots (its type's rule asks for one of each) at the point: both items go to the client in one
        /// packet, whose details hold them, and come back in it; the packet's tariff is charged, not the items'.
        /// </summary>
        [Fact]
        public void PacketOfTwoItemsIsGivenOutAndTakenBackForItsTariff()
        {
            var bootsCategory = CoreDb.Category<ProcatCategory>("Ботинки");
            CoreDb.Tariff(bootsCategory, 200m);
            var rule = Stock.CreateInstance<SkiRuleDataObject>();
            rule.Name = "Лыжи и ботинки";
            rule.Rule = new RuleAll(new RuleSkiCategoryId(_skis.ProcatCategory.Id), new RuleSkiCategoryId(bootsCategory.Id));
            RuleAccessor.CreateInstance().Insert(rule);
            var packetType = Stock.CreateInstance<PacketType>();
            packetType.Name = "Лыжи и ботинки";
            packetType.CheckRuleStorage = rule;
            PacketTypeAccessor.CreateInstance().Insert(packetType);
            CoreDb.Tariff(packetType, 400m);
            foreach (var good in new Category[] { bootsCategory, packetType })
                _point.AccountStocks.AddRange(AccountStock.CreateInstances(good));
            ProcatServiceAccessor.CreateInstance().Update(_point);
            var boots = Stock.CreateInstance<Inventory>();
            boots.Code = AccessDb.NewCode();
            boots.Name = "Ботинки 42";
            boots.ProcatCategory = bootsCategory;
            boots.Owner = _point.SuperAccount;
            InventoryController.InventoryAdd(_point, boots, null);
            var card = Client(1000m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(card).Id;

            Scan(card, _skis.Code, boots.Code, _point.Code);
            var packet = SuperAccountAccessor.CreateInstance().SelectByKey(client).FindFirst<Packet>();
            Assert.Equal(new[] { _skis.Id, boots.Id }, packet.Details.Select(d => d.TargetStock.Id).OrderBy(id => id));
            Assert.Equal(client, SkisOwner());

            Scan(card, _skis.Code, boots.Code, _point.Code);
            Assert.Equal(_point.SuperAccount.Id, SkisOwner());
            Assert.Equal(600m, Money(card));
        }

        /// <summary>
        /// A rental point where the operator takes and gives back pledges: the pledge command stores the client's pledge in a
        /// free cell, the command again gives it back and frees the cell.
        /// </summary>
        [Fact]
        public void PledgeIsStoredInACellAndTheCellFreedOnReturn()
        {
            _logic.StoredPledgesAccess = StoredPledgesWorkAccess.Allow;
            var card = Client(1000m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(card);

            Scan(card, ProcatMainLogicCode.CommandStoredPledge);
            var pledge = StoredPledgeController.GetActive(client);
            Assert.NotNull(pledge);

            Scan(ProcatMainLogicCode.CommandStoredPledge, _point.Code);
            Assert.Null(StoredPledgeController.GetActive(client));
            Assert.DoesNotContain(StoredPledgeAccessor.CreateInstance().SelectAll(pledge.CellNumber), p => p.IsActive);
        }

        /// <summary>An item written off goes to the write-off account (the same account for every item).</summary>
        [Fact]
        public void ItemIsWrittenOff()
        {
            var removal = System.Threading.Tasks.Task.Run(() => InventoryController.InventoryRemove(_point, _skis, null));

            Assert.True(removal.Wait(TimeSpan.FromMinutes(1)));
            Assert.Equal(Belvinix.Core.Data.Access.Helpers.SkiObjectsHelper.SaNull.Id, SkisOwner());
        }

        [Theory]
        [InlineData("blocked")]
        [InlineData("given to another")]
        public void RentalRefusesAndMovesNothing(string reason)
        {
            var holder = _point.SuperAccount.Id;
            if (reason == "given to another")
            {
                var other = Client(1000m);
                Scan(other, _skis.Code, _point.Code);
                holder = SuperAccountAccessor.CreateInstance().GetClient(other).Id;
            }
            var card = Client(1000m);
            if (reason == "blocked")
            {
                var client = SuperAccountAccessor.CreateInstance().GetClient(card);
                client.IsBlocked = true;
                client.BlockReason = "Нарушение правил";
                SuperAccountAccessor.CreateInstance().Update(client);
            }

            Scan(card, _skis.Code, _point.Code);

            Assert.Equal(holder, SkisOwner());
            Assert.Equal(1000m, Money(card));
        }

        /// <summary>A group of helmets at the point is found by its code (read through LINQ as the group the factory makes of the
        /// row, with its amount), as the rental does for a scanned group; on a give-out the point's group is the one that receives.</summary>
        [Fact]
        public void GroupInventoryIsFoundByCode()
        {
            var helmets = Stock.CreateInstance<InventoryGroup>();
            helmets.Code = AccessDb.NewCode();
            helmets.Name = "Шлемы";
            helmets.ProcatCategory = _skis.ProcatCategory;
            helmets.Owner = _point.SuperAccount;
            InventoryController.InventoryAdd(_point, helmets, null, 5m);
            var client = SuperAccountAccessor.CreateInstance().GetClient(Client(0m));

            var group = SelectSingleInventoryGroupByCode.MakeSelection(InventoryController.PackScanCode(helmets.Code, ProcatActions.GiveOut), _point.SuperAccount, client);

            Assert.Equal(helmets.Id, group.Id);
            Assert.Equal(5m, group.Amount);
        }

        /// <summary>An item read through the query of all inventory is the item the factory makes of its row, with the columns
        /// that only items have.</summary>
        [Fact]
        public void ItemReadAsInventoryHasItsOwnColumns()
        {
            var items = InventoryBaseAccessor.CreateInstance().SelectByCategory<Inventory>(_point.SuperAccount.Id, _skis.ProcatCategory.Id);

            Assert.Equal(170, Assert.IsAssignableFrom<Inventory>(items.Single()).InventorizationNumber);
        }
    }
}
