/*
 * Declares the commands sent outward, each addressed first by a Guid instance id. They show
 * client, inventory, service point, message, order or the context for a procat service name, hide
 * the order, print a contract or pays, and call a cashier.
 */
namespace Belvinix.Core.SkiLease
{
    using System;

    using Belvinix.Core.SkiLease.ByCodeSelectors;

    public interface IProcatMainLogicOutput
    {
        void CommandShowClientInfo(Guid instanceId, ClientDesc client);

        void CommandShowInventoryInfo(Guid instanceId, InventoryDesc inventory);

        void CommandShowServicePointInfo(Guid instanceId, int spId);

        void CommandShowMessage(Guid instanceId, MainLogicMessage message);

        void CommandShowOrder(Guid instanceId, ShowOrderPack orderPack);

        void CommandPrintContract(Guid instanceId, ClientDesc client);

        /// <summary>
        /// Могут быть видны любые данные: о клиенте, инвентаре или торговой точке.
        /// </summary>
        void CommandHideOrder(Guid instanceId);

        void CommandShowAutohirizedContext(Guid instanceId, string procatServiceName);

        /// <summary>
        /// The cashier call carries client and currency ids, an amount, and whether the client has
        /// money for the pledge.
        /// </summary>
        void CommandCallCashier(Guid instanceId, int clientId, int currencyId, decimal amount,
            bool clientHasMoneyForPledge);

        void CommandPrintPays(Guid instanceId, ClientPayData data);
    }
}
