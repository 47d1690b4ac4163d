/*
 * Creates transfer records that move rental inventory between the organisation and a client.
 * CreateGroupTransfer handles counted group stock held on both sides, while CreateTransfer handles
 * a single inventory item of quantity one. Both set IsReturn, the before amounts and the stock ids
 * from which TransferBase computes the after amounts.
 */
using System;
using System.Runtime.Serialization;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Procat;

namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class InventoryTransfer : TransferBase
    {
        [DataMember]
        public InventoryDesc Inventory { get; set; }

        public static InventoryTransfer CreateGroupTransfer(InventoryGroup from, InventoryGroup to, decimal amount)
        {
            if (from == null)
                throw new ArgumentNullException();
            if (to == null)
                throw new ArgumentNullException();
            if (from.Owner.LoadState == Data.Model.Base.StockLoadState.Empty)
                throw new ArgumentException("'from' owner load state");
            var result = new InventoryTransfer();
            bool isReturn;
            InventoryBase toTransfer, toTransferOther;
            // Direction comes from the owner types: client to org is a return and org to client is
            // an issue, and the client-side group always fills the client fields. Example: a
            // client group of 3 sending 2 to an org group of 10 gives IsReturn true, AmountClient
            // 3 and AmountOrg 10, with after amounts 1 and 12.
            if (from.Owner.Type == SuperAccountType.Client && to.Owner.Type == SuperAccountType.Org)
            {
                isReturn = true;
                toTransfer = from;
                toTransferOther = to;
            }
            else if (from.Owner.Type == SuperAccountType.Org && to.Owner.Type == SuperAccountType.Client)
            {
                isReturn = false;
                toTransfer = to;
                toTransferOther = from;
            }
            else
            {
                throw new ArgumentException("'from' and 'to' are same or invalid type");
            }
            result.IsReturn = isReturn;
            // The description is always built from the 'from' group, whichever side it is on.
            result.Inventory = InventoryDesc.FromInventory(from);
            result.AmountClient = toTransfer.Amount;
            result.AmountOrg = toTransferOther.Amount;
            result.AmountTransfer = amount;
            result.IdClientStock = toTransfer.Id;
            result.IdOrgStock = toTransferOther.Id;
            return result;
        }

        public static InventoryTransfer CreateTransfer(Inventory from)
        {
            if (from == null)
                throw new ArgumentNullException();
            var result = new InventoryTransfer();
            switch (from.Owner.Type)
            {
                case SuperAccountType.Client:
                    result.IsReturn = true;
                    break;
                case SuperAccountType.Org:
                    result.IsReturn = false;
                    break;
                default:
                    throw new Exception("тип суперсчёта не поддерживается");
            }
            result.Inventory = InventoryDesc.FromInventory(from);
            // The item counts 1 on its owner's side and 0 on the other. A client-held item gives
            // AmountClient 1 and AmountOrg 0, ending at 0 and 1.
            result.AmountClient = result.IsReturn ? 1 : 0;
            result.AmountOrg = result.IsFromOrg ? 1 : 0;
            result.AmountTransfer = 1;
            // Both stock ids refer to the same item record.
            result.IdClientStock = from.Id;
            result.IdOrgStock = from.Id;
            return result;
        }
    }
}
