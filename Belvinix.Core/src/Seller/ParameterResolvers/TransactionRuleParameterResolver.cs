 /*
  * Builds seller parameters for a prize granted by a transaction processing rule instead of a
  * sale: the receiving account of the master transaction is the client, nothing is charged and no
  * extra amounts are added. The base constructor loads the client, takes time, place and service
  * point from the transaction, and prepares a rule log record that the additional action inserts.
  * CountTicketBase sets zero cost, a shifted sell time and no discount. CountTicket and Abonement
  * supply the prize goods from the service point's stocks in the rule's prize category.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using BLToolkit.Data;
 using BLToolkit.Data.Linq;
 using Belvinix.Common;
 using Belvinix.Core.Data.Access;
 using Belvinix.Core.Data.Access.Base;
 using Belvinix.Core.Data.Access.Helpers;
 using Belvinix.Core.Data.Model.Abonements;
 using Belvinix.Core.Data.Model.Accounting;
 using Belvinix.Core.Data.Model.Misc;
 using Belvinix.Core.Data.Model.Seller;
 using Belvinix.Core.Data.Model.ServicePoints.Base;
 using Belvinix.Core.Data.Model.SkiRules;
 using Belvinix.Core.Data.Model.Tariffs;
 using Belvinix.Core.Data.Model.Ticket;
 using Belvinix.Core.Data.Model.Transactions;
 using Belvinix.Core.Data.Model.Base;
 
 namespace Belvinix.Core.Seller.ParameterResolvers
 {
     public abstract class TransactionRuleParameterResolver : IParameterResolver
     {
         protected TransactionRuleParameterResolver(TransactionProcessingRule rule, MasterTransaction transaction)
         {
             // The client is loaded once, here, and that instance serves Client, the pay data and
             // the log record.
             SuperAccount client = SuperAccountAccessor.CreateInstance().SelectByKey(transaction.SuperAccountTo);
 
             OperationTime = () => transaction.TransTime;
             ServicePoint = () => transaction.ServicePoint;
             Client = () => client;
             IsOffline = () => transaction.IsOffline;
             // A single zero payment from the client's Money with the Fail policy and no
             // overdraft.
             PayData = () => new[] { new PayData(client.Money, 0, MoneyNotEnoughPolitics.Fail, 0) };
             AddData = () => _addData;
             // The returned action inserts the log record built below; each invocation inserts
             // that same record object.
             AdditionalActions = () => AddLogEntry;
             // Links the master transaction, the client, the transaction time and the rule that
             // produced the prize.
             _logEntry = new TransactionProcessingRuleLog
             {
                 MasterTransactionId = transaction.Id,
                 SuperAccountId = client.Id,
                 Time = transaction.TransTime,
                 TransactionProcessingRuleId = rule.TransactionProcessingRuleId
             };
             
             Place = () => transaction.Place;
         }
         
         public abstract class CountTicketBase : TransactionRuleParameterResolver, ICountTicketParameterResolver
         {
             private static readonly DiscountData[] _discountData = new[] {new DiscountData(DiscountSource.None, 0, null, null)};
             protected CountTicketBase(TransactionProcessingRule rule, MasterTransaction transaction): base(rule, transaction)
             {
                 Payer = Client;
                 Cost = () => 0;
                 // The prize is dated from the transaction time shifted by the rule, e.g.
                 // TransTime 10:00 with ShiftMinutes 30 gives 10:30.
                 SellTime = () => transaction.TransTime.AddMinutes(rule.ShiftMinutes);
                 TimingSchedules = () => _timingSchedules;
                 DiscountData = () => _discountData;
                 // A transaction without a check detail reports id 0.
                 CheckDetail = () => new CheckMok { CheckDetailId = transaction.CheckDetailId ?? 0 };
             }

             public Func<SuperAccount> Payer { get; private set; }
             public Func<decimal> Cost { get; private set; }
             public Func<DateTime?> SellTime { get; private set; }
             /// <summary>
             /// One empty list shared by every instance, so a change to it would show in all of
             /// them.
             /// </summary>
             private static readonly List<TimingSchedule> _timingSchedules = new List<TimingSchedule>();
             public Func<List<TimingSchedule>> TimingSchedules { get; private set; }
             public Func<IEnumerable<DiscountData>> DiscountData { get; private set; }
         }
 
         public sealed class CountTicket : CountTicketBase
         {
             public CountTicket(TransactionProcessingRule rule, MasterTransaction transaction) : base(rule, transaction)
             {
                 // The query is deferred. Each enumeration scans the service point's count-ticket
                 // stocks and yields one unit per stock in the prize category, or nothing when
                 // none match.
                 GoodData = () => transaction.ServicePoint.AccountStocks.OfType<CountTicketTypeStock>().
                     Where(a => a.StockCategory.Id == rule.PrizeCategoryId).Select(a => new AmountData(a, 1));
             }
 
             public override Func<IEnumerable<AmountData>> GoodData { get; protected set; }
         }
 
         public sealed class Abonement : CountTicketBase, IAbonementParameterResolver
         {
             public Abonement(TransactionProcessingRule rule, MasterTransaction transaction) : base(rule, transaction)
             {
                 // The stock is looked up at construction. First throws InvalidOperationException
                 // when no abonement stock has the prize category, so creating this resolver fails
                 // in that case.
                 var abonement = transaction.ServicePoint.AccountStocks.OfType<AbonementTypeStock>().
                     First(a => a.StockCategory.Id == rule.PrizeCategoryId);
                 GoodData = () => new[] { new AmountData(abonement, 1) };
                 // The granted amount is the abonement type's default minutes.
                 AbonementAmount = () => abonement.AbonementType.DefaultAmountInMinutes;
                 Init = () => null;
             }
 
             public override Func<IEnumerable<AmountData>> GoodData { get; protected set; }
             public Func<decimal> AbonementAmount { get; private set; }
             public Func<Action<Data.Model.Abonements.Abonement>> Init { get; private set; }
         }
 
         /// <summary>
         /// Shared empty array returned by AddData, so rule prizes credit nothing extra.
         /// </summary>
         static readonly AmountData[] _addData = new AmountData[0];
 
         void AddLogEntry(DbManager db)
         {
             db.Insert(_logEntry);
         }
 
         public Func<DateTime> OperationTime { get; private set; }
         public Func<ServicePoint> ServicePoint { get; private set; }
         public Func<SuperAccount> Client { get; private set; }
         public Func<bool> IsOffline { get; private set; }
         public abstract Func<IEnumerable<AmountData>> GoodData { get; protected set; }
         public Func<IEnumerable<PayData>> PayData { get; private set; }
         public Func<IEnumerable<AmountData>> AddData { get; private set; }
         public Func<Action<DbManager>> AdditionalActions { get; private set; }
         TransactionProcessingRuleLog _logEntry;
         public Func<Geography> Place { get; private set; }
         public Func<ICheckDetailId> CheckDetail { get; private set; }
         
         private class CheckMok : ICheckDetailId
         {
             public int CheckDetailId { get; set; }
         }
     }
 }
