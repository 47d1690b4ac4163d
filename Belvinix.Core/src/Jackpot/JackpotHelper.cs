/*
 * Keeps client records in step with an external credit and payment exchange. DoImport matches
 * incoming credit entries to standard clients by ExternalId or by card, can register missing
 * clients and cards, and sets each client's category and ExternalId. DoExport sells money to every
 * linked client with a negative balance and collects the amounts into a PayData. DoCardRegistry
 * and DoPmRegistry write text listings: unregistered cards, and H/P/O/T lines for transactions
 * made since the last stored export. DoPmRegistry only returns the advanced PmRegistryData, so the
 * caller must pass it to SavePmData or the next run reuses the same time window and batch number.
 */
#define VERBOSE
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Export;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Jackpot.Model;
using ALVITIA.Common.CardStuff;
using ALVITIA.Common.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Belvinix.Core.Jackpot
{
    public static class JackpotHelper
    {
        private const string PmRegistryDataKey = "PM.Solredor.Registry";
        /// <summary>
        /// Log, Import, Export and PmRegistry are the source and action tags passed to every logger
        /// call in this class.
        /// </summary>
        private const string Log = "JackpotHelper";
        private const string Import = "DoImport";
        private const string Export = "DoExport";
        private const string PmRegistry = "PmRegistry";

        /// <summary>
        /// Errors are caught only around the whole loop, so an exception on one entry stops the
        /// remaining entries; it is logged and never rethrown. Each client is saved with sa.Update
        /// as it is processed.
        /// </summary>
        public static void DoImport(CreditData creditData, SimpleLogger logger, bool useCardName, CodeConvert codeConvert, ServicePoint sp, CardMediaType cmt)
        {
            try
            {
                var controller = new SellActionsControllerBase();

                using (var db = new DbManager())
                {
                    var tableGetClient = db.GetTable<SuperAccount>();
                    var sa = SuperAccountAccessor.CreateInstance();
                    // ToDictionary throws on two categories sharing an ExternalId, and the outer
                    // catch then ends the import before any entry is read.
                    var catDic = ((ClientCategoryAccessor)StockDataAccess<ClientCategory, ClientCategoryAccessor>.CreateInstance())
                        .SelectAll(db)
                        .Where(a => !string.IsNullOrEmpty(a.ExternalId))
                        .ToDictionary(a => a.ExternalId, a => a);
                    var cardAccessor = CardAccessor.CreateInstance();

                    catDic.Add(string.Empty, ClientCategory.CreateInstance());

                    foreach (var creditEntry in creditData.CreditEntries)
                    {
                        ClientCategory cc;

                        // An entry with no category code gets a fresh default category; a code
                        // with no matching category is logged and the entry is skipped.
                        if (string.IsNullOrEmpty(creditEntry.CategoryCode))
                            cc = ClientCategory.CreateInstance();
                        else
                            if (!catDic.TryGetValue(creditEntry.CategoryCode, out cc))
                            {
                                logger.ToLog(Log, Import, "Нет категории для кода: {0}", creditEntry.CategoryCode);
                                continue;
                            }

                        // The first match is by ExternalId among StdClient accounts; card matching
                        // below is only a fallback.
                        var client = tableGetClient.FirstOrDefault(_ => _.ExternalId == creditEntry.ExternalId && _.Type == SuperAccountType.StdClient);

                        // The converted code is computed even when the client is already found,
                        // because the card check and the log messages below need it.
                        var convertedCode = creditEntry.Card.CodeConvert(codeConvert);
                        if (client == null)
                        {
                            // With useCardName the fallback matches on the card's name: two or
                            // more candidates skip the entry, and none leaves client null.
                            // Otherwise it matches by converted card code.
                            if (useCardName)
                            {
                                var candidates = sa.GetClientsByCardNamePlain(db, creditEntry.Card);
                                // An ambiguous card name skips the entry.
                                if (candidates.Count > 1)
                                {
                                    logger.ToLog(Log, Import, "Обнаружено {0} клиентов с бортовым номером карты {1}, запись будет проигнорирована", candidates.Count, creditEntry.Card);
                                    continue;
                                }

                                if (candidates.Count == 1)
                                {
                                    client = candidates[0];
                                }
                            }
                            else
                                client = sa.GetClientPlain(db, convertedCode);
                        }

                        // A client still not found is created only when both sp and cmt are given.
                        // It is inserted first so it has an Id before GiveCard links the card;
                        // without sp and cmt the entry is skipped.
                        if (client == null)
                        {
                            logger.ToLog(Log, Import, "Нет клиента с ExternalId={0} или картой ({2} {3}) {1}", creditEntry.ExternalId, creditEntry.Card, (useCardName) ? "бортовой номер" : "код", convertedCode);
                            if (sp != null && cmt != null)
                            {
                                logger.ToLog(Log, Import, "\t\tрегистрация нового клиента", creditEntry.ExternalId);
                                var card = GetOrCreateCard(db, creditEntry, convertedCode, cmt);
                                client = SuperAccount.CreateInstance();
                                client.Type = SuperAccountType.StdClient;
                                sa.Insert(db, client);
                                controller.GiveCard(card, sp, client);
                            }
                            else
                                continue;
                        }

                        // Category and ExternalId are overwritten on every match, so a client
                        // found through its card becomes linked to the entry's ExternalId.
                        client.ClientCategory.Id = cc.Id;
                        client.ExternalId = creditEntry.ExternalId;
                        sa.Update(db, client);

                        // Only in code mode: the client is reloaded by key to read its current
                        // cards. If none has the converted code (compared with Same) and
                        // registration is possible, one is issued. A non-empty, different CardName
                        // then renames the card.
                        if (!useCardName)
                        {
                            var rClient = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(client.Id);
                            var card = rClient.FindAll<Card>().Where(a => a.Code.Same(convertedCode)).FirstOrDefault();
                            if (card == null && sp != null && cmt != null)
                            {
                                card = GetOrCreateCard(db, creditEntry, convertedCode, cmt);
                                controller.GiveCard(card, sp, client);
                            }
                            if (card != null && !string.IsNullOrEmpty(creditEntry.CardName) && card.Name != creditEntry.CardName)
                            {
                                card.Name = creditEntry.CardName;
                                cardAccessor.Update(db, card);
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                logger.ToLog(Log, Import, error);
            }
        }

        /// <summary>
        /// An existing card with this code is returned unchanged, so its media type and name are
        /// kept. A new card gets cmt and the entry's name but is not inserted here; the caller
        /// hands it to GiveCard.
        /// </summary>
        private static Card GetOrCreateCard(DbManager db, CreditEntry creditEntry, string convertedCode, CardMediaType cmt)
        {
            var card = CardAccessor.CreateInstance().SelectByCode(db, convertedCode);
            if (card == null)
            {
                card = Card.CreateInstance(convertedCode);
                card.MediaType = cmt;
                card.Name = creditEntry.CardName;
            }
            return card;
        }

        /// <summary>
        /// Returns null on any error outside the per-debtor handling. TotalAmount and TotalCount
        /// cover only the entries that were added.
        /// </summary>
        public static PayData DoExport(ServicePoint sp, SimpleLogger logger, bool useCardName, CodeConvert codeConvert)
        {
            try
            {
                var payData = new PayData
                {
                    ExportDateTime = DateTimeExtensions.Now,
                    PayEntries = new List<PayEntry>(),
                };

                var controller = new SellActionsControllerBase();

                using (var db = new DbManager())
                {
                    var tableAccount = db.GetTable<AccountStock>();
                    // Debtors are money stocks with a negative amount whose owner is a StdClient
                    // with a non-empty ExternalId. The ids are materialized into a list first, so
                    // the balance changes from SellMoney do not feed back into the query.
                    var debtorsToExport = tableAccount.Where(_ => _.StockType == StockName.Money && _.Owner.ExternalId != string.Empty && _.Owner.Type == SuperAccountType.StdClient && _.Amount < 0).Select(_ => _.Owner.Id).ToList();

                    logger.ToLog(Log, Export, "Записей на экспорт: {0}", debtorsToExport.Count);

                    var sa = SuperAccountAccessor.CreateInstance(db);
                    foreach (var debtorId in debtorsToExport)
                    {
                        // ProcessDebtor catches its own errors, so a failed debtor is logged and
                        // left out of payData while the others continue.
                        ProcessDebtor(sa, payData, debtorId, controller, sp, useCardName, logger, codeConvert);
                    }
                }

                payData.TotalAmount = payData.PayEntries.Sum(a => a.Amount);
                payData.TotalCount = payData.PayEntries.Count;

                return payData;
            }
            catch (Exception error)
            {
                logger.ToLog(Log, Export, error);
                return null;
            }
        }

        /// <summary>
        /// Writes a header line, then one line per unregistered card with the converted code and
        /// name. For example, captions "Code" and "Name" with separator ";" give "Code;Name\r\n"
        /// first.
        /// </summary>
        public static StringBuilder DoCardRegistry(CodeConvert codeConvert, string codeCaption, string nameCaption, string separator)
        {
            var res = new StringBuilder();
            res.AppendFormat("{0}{1}{2}\r\n", codeCaption, separator, nameCaption);
            var query =
                from card in new DataContext().GetTable<Card>()
                where card.StockType == StockName.UnregisteredCard
                select card;
            foreach (var card in query)
            {
                res.AppendFormat("{0}{1}{2}\r\n", card.Code.CodeConvert(codeConvert), separator, card.Name);
            }

            return res;
        }

        /// <summary>
        /// The amount is the absolute balance: a balance of -150 sells 150 and records 150. If
        /// SellMoney throws, no entry is added. Only the first card is used; a client with no card
        /// gets a blank card instance.
        /// </summary>
        private static void ProcessDebtor(SuperAccountAccessor sa, PayData payData, int clientId, SellActionsControllerBase controller, ServicePoint sp, bool useCardName, SimpleLogger logger, CodeConvert codeConvert)
        {
            try
            {
                var client = sa.SelectByKey(clientId);
                var entryAmount = Math.Abs(client.Money.Amount);
                controller.SellMoney(entryAmount, sp, client);

                var card = client.FindFirst<Card>() ?? Card.CreateInstance();
                var convertedCode = card.Code.CodeConvert(codeConvert);
                var payEntry = new PayEntry
                {
                    Amount = entryAmount,
                    Card = useCardName ? card.Name : convertedCode,
                    ExternalId = client.ExternalId,
                };
                payData.PayEntries.Add(payEntry);

                logger.ToLog(Log, Export, "Выгружены данные по клиенту № {0}, карта ({1} {4}) {2}, сумма {3:c2}", clientId, (useCardName) ? "бортовой номер" : "код", payEntry.Card, payEntry.Amount, convertedCode);
            }
            catch (Exception error)
            {
                logger.ToLog(Log, Export, "Ошибка при выгрузке данных по клиенту № {0}", clientId);
                logger.ToLog(Log, Export, error);
            }
        }

        #region PM registry
        /// <summary>
        /// Covers transactions from the stored LastExportTime up to, but not including, now. The
        /// batch number is the stored Id plus one, padded to six digits (Id 41 gives "000042"). On
        /// any error it logs and returns null, and the stored data is left as it was.
        /// </summary>
        public static PmRegistryData DoPmRegistry(SimpleLogger logger, StringBuilder dest, string partnerId, string netId, bool useCardName, CodeConvert codeConvert, string cardType, string seree)
        {
            try
            {
                var pmData = GetPmData();
                logger.ToLog(Log, PmRegistry, "Starting PM Registry, previous data Id:{0}, ExportTime = {1}", pmData.Id, pmData.LastExportTime);
                var exportDate = DateTimeExtensions.Now;
                var lastDateStr = exportDate.ToString("yyyyMMddHHmmss");
                var batchNo = (pmData.Id + 1).ToString("D6");
                var transactionCount = 0;
                using (var dm = new DbManager())
                {
                    var exportAccessor = ExportAccessor.CreateInstance();
                    var dicCategory = exportAccessor.SelectCategories(dm, true).ToDictionary(a => a.Id, a => a);
                    // Only accounts with a non-empty ExternalId take part; this query filters the
                    // transactions, the cards and the client dictionary below.
                    var tableSuperAccount = from a in dm.GetTable<SuperAccount>()
                                            where !string.IsNullOrEmpty(a.ExternalId)
                                            select a;
                    // A transaction is kept when its SuperAccountTo is one of those accounts and
                    // its time falls inside the window.
                    var tableMasterTransaction = from m in dm.GetTable<MasterTransaction>()
                                                 where m.TransTime >= pmData.LastExportTime && m.TransTime < exportDate
                                                 join sa in tableSuperAccount on m.SuperAccountTo equals sa.Id
                                                 select m;
                    var operations = exportAccessor.SelectOperations(dm, tableMasterTransaction, true);

                    var cardsQuery = from a in dm.GetTable<Card>()
                                     where a.StockType == StockName.UnregisteredCard
                                     join cl in tableSuperAccount on a.Owner.Id equals cl.Id
                                     select new { a.Owner.Id, a.Code, a.Name };
                    // cardDic maps owner id to card code or name. If an owner has several
                    // unregistered cards, the last one enumerated wins.
                    var dicClients = tableSuperAccount.ToDictionary(a => a.Id, a => a);
                    var cardDic = new Dictionary<int, string>(dicClients.Count);
                    foreach (var card in cardsQuery)
                    {
                        cardDic[card.Id] = useCardName ? card.Name : card.Code.CodeConvert(codeConvert);
                    }

                    // Header line: partner id, net id, batch number and export timestamp.
                    dest.AppendFormat("H;{0};{1};{2};{3}", partnerId, netId, batchNo, lastDateStr);
                    dest.AppendLine();
                    foreach (var op in operations)
                    {
                        var cl = op.Sell.FirstOrDefault(a => a.StockType.IsGood());//все не наши документы мы не берем, а климент по всем документам один
                        if (cl != null && dicClients.ContainsKey(cl.ClientId))
                        {
                            var opAmount = op.Pay.Where(a => a.StockType == StockName.Money).Sum(a => a.Amount);
                            var cardNo = string.Empty;

                            // A client with no unregistered card throws, which aborts the whole
                            // registry: the method returns null and no batch is consumed.
                            if (!cardDic.TryGetValue(cl.ClientId, out cardNo))
                            {
                                throw new InvalidOperationException("Нет карты для клиента №" + cl.ClientId);
                            }

                            // Amounts are written in hundredths, so 12.5 gives 1250. The reference
                            // is the transaction time, "X", the operation Id as eight hex digits
                            // (255 gives 000000FF), "X", then seree.
                            dest.AppendFormat("P;{4};{0};{1:g0};643;{2:yyyyMMddHHmmss}X{3:X8}X{5};{2:yyyyMMddHHmmss};;;;;", cardNo, opAmount * 100, op.TransTime, op.Id, cardType, seree);
                            dest.AppendLine();
                            // The O line repeats the amount under the client's category NN. A
                            // category missing from dicCategory throws KeyNotFoundException and
                            // aborts the run.
                            dest.AppendFormat("O;{0};1;{1:g0}", dicCategory[cl.CategoryId].NN, opAmount * 100);
                            dest.AppendLine();
                            transactionCount++;
                        }
                    }

                    // The trailer counts the P/O pairs written, and the same count is stored in
                    // EntryCounter.
                    dest.AppendFormat("T;{0}", transactionCount);
                    dest.AppendLine();
                }

                pmData.Id++;
                pmData.LastExportTime = exportDate;
                pmData.EntryCounter = transactionCount;
                return pmData;
            }
            catch (Exception error)
            {
                logger.ToLog(Log, Export, error);
                return null;
            }
        }

        /// <summary>
        /// Persists the state under PmRegistryDataKey, replacing any earlier value.
        /// </summary>
        public static void SavePmData(PmRegistryData pm)
        {
            StorageAccessor<StorageBase<object>, object>.SetValue(PmRegistryDataKey, pm);
        }

        /// <summary>
        /// After deletion, GetPmData returns a new default PmRegistryData, so the next run starts
        /// from its default Id and LastExportTime.
        /// </summary>
        public static void ResetPmData()
        {
            var sa = StorageAccessor<StorageBase<object>, object>.CreateInstance();
            sa.Delete(PmRegistryDataKey);
        }

        /// <summary>
        /// Reads, changes and saves the stored data; the next DoPmRegistry batch number will be id
        /// + 1.
        /// </summary>
        public static void SetPmId(int id)
        {
            var pmData = GetPmData();
            pmData.Id = id;
            SavePmData(pmData);
        }

        /// <summary>
        /// Returns a new PmRegistryData when nothing is stored under the key.
        /// </summary>
        public static PmRegistryData GetPmData()
        {
            return StorageAccessor<StorageBase<object>, object>.GetValue(PmRegistryDataKey, new PmRegistryData());
        }

        /// <summary>
        /// Sets the start of the window that the next DoPmRegistry run will export.
        /// </summary>
        public static void SetPmLastDate(DateTime dateTime)
        {
            var pmData = GetPmData();
            pmData.LastExportTime = dateTime;
            SavePmData(pmData);
        }
        #endregion
    }
}
