/*
 * Finds the inventory group that a scanned code refers to, on the side of the account that
 * receives the operation. The string overload unpacks the scan code into an inventory code and an
 * action, and returns null when that fails. The main overload loads matching groups for both
 * organisation and client and swaps in the instances those accounts already hold. It then picks
 * the destination owner from the action and returns that owner's group. When only an organisation
 * group exists on a return, it creates an empty client group instead.
 */
using System;
using System.Collections.Generic;

using BLToolkit.Data;

using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;

using Belvinix.Core.Controllers;

namespace Belvinix.Core.SkiLease.ByCodeSelectors
{
    public class SelectSingleInventoryGroupByCode
    {
        public static InventoryGroup MakeSelection(string scanCode,
            SuperAccount org, SuperAccount client)
        {
            string inventoryCode;
            ProcatActions action;
            if (!InventoryController.TryUnpackScanCode(scanCode, out inventoryCode, out action)) return null;

            InventoryGroup invG = MakeSelection(inventoryCode, action, org, client);
            return invG;
        }

        public static InventoryGroup MakeSelection(string inventoryCode,
            ProcatActions action, SuperAccount org, SuperAccount client)
        {
            using (DbManager db = new DbManager())
            {
                InventoryBaseAccessor accessor = InventoryBaseAccessor.CreateInstance(db);
                // org and client must both be non-null. Their Ids select the groups of each
                // account.
                List<InventoryGroup> gOrg = accessor.SelectGroupByCode(inventoryCode, org.Id);
                List<InventoryGroup> gClt = accessor.SelectGroupByCode(inventoryCode, client.Id);
                List<InventoryGroup> union = new List<InventoryGroup>(gOrg.Count + gClt.Count);
                union.AddRange(gOrg); union.AddRange(gClt);
                //эта операция гарантирует, что если среди коллекций есть совпадения, как по Id,
                //так и по ссылкам на объекты, то одно заменится на другое и получится очищенная коллекция
                for (int i = 0; i < union.Count; i++)
                {
                    InventoryGroup group = union[i];
                    InventoryGroup unique = null;
                    // When a group's owner Id matches both accounts, the org call runs last and
                    // its result wins. A null result leaves the loaded group in the list.
                    if (group.Owner.Id == client.Id) unique = client.AddUnique(group, false);
                    if (group.Owner.Id == org.Id) unique = org.AddUnique(group, false);
                    if (unique != null) union[i] = unique;
                }

                SuperAccount destOwner;
                // GiveOut targets the organisation and Return targets the client. Any other action
                // yields no group.
                switch (action)
                {
                    case ProcatActions.GiveOut:
                        destOwner = org;
                        break;
                    case ProcatActions.Return:
                        destOwner = client;
                        break;
                    default:
                        return null;
                }

                //из объединения находим группу, которая соответствует владельцу-получателю операции
                InventoryGroup fromOrg = null, toOrg = null;
                // The loop stops at the first group owned by the destination, so on a return
                // fromOrg holds the last organisation group seen before that point. For [orgG,
                // clientG], fromOrg is orgG and toOrg is clientG. For [clientG, orgG], fromOrg
                // stays null.
                foreach (InventoryGroup group in union)
                {
                    if (action == ProcatActions.Return && group.Owner.Id == org.Id) fromOrg = group;
                    if (group.Owner.Id == destOwner.Id) { toOrg = group; break; }
                }
                // Only a return can set fromOrg, so a group is created here only on a return with
                // no client group yet. The new group is made compatible with the organisation's
                // group, given the client's Id and started at amount 0.
                if (union.Count > 0 && toOrg == null && fromOrg != null)
                {
                    InventoryGroup newg = InventoryGroup.CreateCompatitableGroup(fromOrg);
                    newg.Owner.Id = client.Id;
                    newg.Amount = 0;
                    toOrg = newg;
                }
                else if (toOrg != null && toOrg.Owner != destOwner)
                    throw new InvalidOperationException("Ошибка в алгоритме");
                if (toOrg != null && toOrg.Owner.LoadState == StockLoadState.NONE)
                {
                    //может случиться, что выбранные группы принадлежат владельцам,
                    //которые не загружены (например, если была осуществлена выборка
                    //по всем организациям, то родительские лица для групп тоже не загружаются)
                    SuperAccountAccessor saccessor = SuperAccountAccessor.CreateInstance(db);
                    int id = toOrg.Owner.Id;
                    SuperAccount loadedOwner = saccessor.PlainSelectByKey(id);
                    toOrg.Owner = loadedOwner;
                }
                // Accepts the current state of the returned group, including a freshly created
                // one, before handing it back.
                if (toOrg != null) toOrg.AcceptChanges();
                return toOrg;
            }
        }
    }
}
