/*
 * Classifies a scanned code by looking it up as several kinds of record at once, and reports every
 * kind that matched. The words CANCEL and PLEDGE are recognised as commands without touching the
 * database. Any other code is searched, within one DbManager, as a card, an individual inventory
 * item, an inventory group, a service and a reservation order. Each hit is OR-ed into the
 * CodeTypes flags and appended to a list in a fixed order. The found objects are returned
 * alongside, so callers need not query again.
 */
using System;
using System.Collections.Generic;

using BLToolkit.Data;

using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Procat.Reservation;
using Belvinix.Core.Data.Model.ServicePoints;

using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;

namespace Belvinix.Core.SkiLease.ByCodeSelectors
{
    public class ScanCodeParser
    {
        public static ScanCodeParserResult Parse(string scancode,
            SuperAccount org, SuperAccount client)
        {
            Inventory inv = null;
            InventoryGroup invG = null;
            ProcatService sp = null;
            Card card = null;
            ReservationOrder resOrder = null;
            CodeTypes codeType;
            List<CodeTypes> recordgedCodeTypes = new List<CodeTypes>();

            // The code is trimmed before the two command words are compared and before the
            // database lookups below.
            var code = scancode = scancode.Trim();
            // The comparison is exact and case-sensitive, so "cancel" is not treated as a command
            // and goes on to the lookups below.
            if (code == "CANCEL")
                codeType = CodeTypes.CommandCancel;

            else if (code == "PLEDGE")
                codeType = CodeTypes.CommandStoredPledge;
            
            else
            {            
                using(DbManager db = new DbManager())
                {
                    CardAccessor accCard = CardAccessor.CreateInstance(db);
                    card = accCard.SelectByCode(scancode);
                    bool isDiscount = false;
                    bool isOrg = false;
                    bool isStuff = false;
                    bool isClient = false;
                    if (card != null)
                    {
                        SuperAccount ownerCrd = card.Owner;
                        // The card owner must be at least partly loaded. An unloaded owner stops
                        // the parse with an exception.
                        if (ownerCrd.LoadState == StockLoadState.NONE) throw new InvalidOperationException(CommonResources.SA_NOT_LOADED);
                        // When the card belongs to the caller's org, the card is removed from
                        // org.AccountStocks and its Owner is set to the org object passed in. The
                        // flags below are still read from the owner reference taken before that
                        // swap.
                        if (org != null && ownerCrd.Id == org.Id)
                        {
                            org.AccountStocks.Remove(card);
                            card.Owner = org;
                        }
                        // Only operatable owners can make a card a discount card, and such owners
                        // must be fully loaded or the parse throws.
                        if (ownerCrd.IsOperatable)
                        {
                            if (ownerCrd.LoadState != StockLoadState.ALL) throw new InvalidOperationException();
                            isDiscount = card.IsDiscount;
                        }
                        isOrg = ownerCrd.IsOrganization;
                        isClient = ownerCrd.IsClient;
                        isStuff = ownerCrd.IsStuff;
                    }

                    InventoryBaseAccessor accInv = InventoryBaseAccessor.CreateInstance(db);
                    inv = accInv.SelectIndividualByCode(scancode, client, org);
                    // Groups are looked up only when a client is given, because MakeSelection
                    // reads both org.Id and client.Id.
                    if (client != null) invG = SelectSingleInventoryGroupByCode.MakeSelection(scancode, org, client);

                    ProcatServiceAccessor accSp = ProcatServiceAccessor.CreateInstance(db);
                    sp = accSp.SelectByCode(scancode);

                    ReservationOrderAccessor accResord = ReservationOrderAccessor.CreateInstance(db);
                    resOrder = accResord.SelectByCode(db, scancode);

                    // Starts from Unknown and OR-s in one flag per match. The list records the
                    // same flags in the same order, so it stays empty when nothing matched.
                    codeType = CodeTypes.Unknown;
                    if (card != null)
                    {
                        // DiscountCard takes precedence over Client: a discount card with a client
                        // owner yields DiscountCard only. OrganizationCard and StuffCard are added
                        // independently of both.
                        if (isDiscount)
                        {
                            codeType |= CodeTypes.DiscountCard;
                            recordgedCodeTypes.Add(CodeTypes.DiscountCard);
                        }
                        else if (isClient)
                        {
                            codeType |= CodeTypes.Client;
                            recordgedCodeTypes.Add(CodeTypes.Client);
                        }
                        if (isOrg)
                        {
                            codeType |= CodeTypes.OrganizationCard;
                            recordgedCodeTypes.Add(CodeTypes.OrganizationCard);
                        }
                        if (isStuff)
                        {
                            codeType |= CodeTypes.StuffCard;
                            recordgedCodeTypes.Add(CodeTypes.StuffCard);
                        }
                    }


                    if (inv != null)
                    {
                        codeType |= CodeTypes.Inventory;
                        recordgedCodeTypes.Add(CodeTypes.Inventory);
                    }

                    if (invG != null)
                    {
                        codeType |= CodeTypes.InventoryGroup;
                        recordgedCodeTypes.Add(CodeTypes.InventoryGroup);
                    }

                    if (sp != null)
                    {
                        codeType |= CodeTypes.Operator;
                        recordgedCodeTypes.Add(CodeTypes.Operator);
                    }

                    if (resOrder != null)
                    {
                        codeType |= CodeTypes.ReservationOrder;
                        recordgedCodeTypes.Add(CodeTypes.ReservationOrder);
                    }
                }
            }

            // For the two command words, all found objects stay null and the list is empty.
            ScanCodeParserResult result = new ScanCodeParserResult
            {
				CodeTypes = codeType,
				Inv = inv,
				InvG = invG,
				Sp = sp,
				Card = card,
                CodeTypesArr = recordgedCodeTypes.ToArray(),
                ReservationOrder = resOrder
            };
            return result;
        }
    }
}
