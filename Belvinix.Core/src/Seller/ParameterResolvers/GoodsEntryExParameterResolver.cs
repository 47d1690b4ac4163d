 /*
  * Turns one sold goods position into lazily read seller parameters: time, service point, client,
  * one unit of the goods, how it is paid, what bonus is credited, the check line and the place.
  * The abstract base fills the shared delegates from the position in its constructor. The nested
  * Good adds cost, discount and payer, and Timable adds sell time and schedules. Callers go
  * through Resolve, which picks the nested type by the kind of goods.
  */
 using System;
 using System.Collections.Generic;
 using BLToolkit.Data;
 using Belvinix.Common;
 using Belvinix.Core.Data.Access;
 using Belvinix.Core.Data.Access.Helpers;
 using Belvinix.Core.Data.Model.Accounting;
 using Belvinix.Core.Data.Model.Misc;
 using Belvinix.Core.Data.Model.Seller;
 using Belvinix.Core.Data.Model.ServicePoints.Base;
 using Belvinix.Core.Data.Model.Tariffs;
 using Belvinix.Core.SkiKassir;
 
 namespace Belvinix.Core.Seller.ParameterResolvers
 {
     public abstract class GoodsEntryExParameterResolver : IParameterResolver
     {
         /// <summary>
         /// OperationTime's delegate reads this field at each call, so a derived class changing it
         /// changes the reported time; the other delegates capture the constructor arguments
         /// instead.
         /// </summary>
         protected DateTime _operationTime;
         protected GoodsEntryEx _position;
 
         private readonly ServicePoint _servicePoint;
 
         protected GoodsEntryExParameterResolver(GoodsEntryEx position, DateTime operationTime, ServicePoint servicePoint, Geography place)
         {
             _position = position;
             _operationTime = operationTime;
             _servicePoint = servicePoint;
             OperationTime = () => _operationTime;
             ServicePoint = () => _servicePoint;
             Client = () => position.Client;
             IsOffline = () => false;
             GoodData = () => (new[] {new AmountData(position.Good, 1m)});
             var pays = new List<PayData>();
             // The money payment is price plus discount minus the bonus part, e.g. Price 100,
             // Discount 10, BonusAmount 30 gives 80 from Money. The overdraft comes from the
             // position's price base, and the position's MoneyNotEnoughPolitics flag selects Fail
             // over AddRetail.
             pays.Add(new PayData(position.Client.Money, position.Price + position.Discount - position.BonusAmount,
                 position.MoneyNotEnoughPolitics ? MoneyNotEnoughPolitics.Fail : MoneyNotEnoughPolitics.AddRetail, position.PriceBase.Overdraft));
             // When bonus may pay, a second payment of BonusAmount comes from the client's Bonus
             // account with zero overdraft, so with the numbers above the two parts are 80 and 30.
             if (position.CanPayBonus)
                 pays.Add(new PayData(position.Client.Bonus, position.BonusAmount, MoneyNotEnoughPolitics.AddRetail, 0));
             // The lists are built once here, so each call to the delegate returns the same
             // instance.
             PayData = () => pays;
             var adds = new List<AmountData>();
             if (position.CanAddBonus)
                 adds.Add(new AmountData(SkiObjectsHelper.FindBonus(_servicePoint), position.BonusAmountToAdd));
             AddData = () => adds;
             CheckDetail = () => position;
             Place = () => place;
         }
 
         public Func<DateTime> OperationTime { get; private set; }
         public Func<ServicePoint> ServicePoint { get; private set; }
         public Func<SuperAccount> Client { get; private set; }
         public Func<bool> IsOffline { get; private set; }
         public Func<IEnumerable<AmountData>> GoodData { get; private set; }
         public Func<IEnumerable<PayData>> PayData { get; private set; }
         public Func<IEnumerable<AmountData>> AddData { get; private set; }
         public Func<Action<DbManager>> AdditionalActions { get; protected set; }
         public Func<ICheckDetailId> CheckDetail { get; private set; }
         public Func<Geography> Place { get; private set; }
 
         class Good : GoodsEntryExParameterResolver, IGoodParameterResolver
         {
             public Good(GoodsEntryEx position, DateTime operationTime, ServicePoint servicePoint, Cashier cashier, SuperAccount payer, Geography place) :
                 base(position, operationTime, servicePoint, place)
             {
                 // Cost adds Discount back to Price, e.g. Price 90 and Discount 10 give 100.
                 Cost = () => position.Price + position.Discount;
                 var dd = new List<DiscountData>();
                 // A negative discount is recorded as zero, e.g. Discount -5 gives 0; the source
                 // is Client when the cashier holds a client discount, otherwise Rule.
                 decimal discount = position.Discount > 0 ? position.Discount : 0;
                 dd.Add(new DiscountData(cashier.ClientDiscount != null ? DiscountSource.Client : DiscountSource.Rule, discount,
                     cashier.RuleDiscount, cashier.ClientDiscount));
                 DiscountData = () => dd;
                 // Falls back to the position's client when no payer was passed, checked at each
                 // call.
                 Payer = () => payer ?? Client();
             }
             public Func<decimal> Cost { get; private set; }
             public Func<IEnumerable<DiscountData>> DiscountData { get; private set; }
             public Func<SuperAccount> Payer { get; private set; }
         }
 
         class Timable : Good, ITimeableParameterResolver
         {
             public Timable(GoodsEntryEx position, DateTime operationTime, ServicePoint servicePoint, Cashier cashier, SuperAccount payer, Geography place) : 
                 base(position, operationTime, servicePoint, cashier, payer, place)
             {
                 SellTime = () => position.SellDateTime;
                 TimingSchedules = () => position.Schedules;
             }
             public Func<DateTime?> SellTime { get; private set; }
             public Func<List<Data.Model.Base.TimingSchedule>> TimingSchedules { get; private set; }
         }
 
         internal static IParameterResolver Resolve(GoodsEntryEx position, DateTime operationTime, 
             ServicePoint servicePoint, Cashier cashier, SuperAccount payer, Geography place)
         {
             // Goods implementing ITimeable get Timable, which also exposes the position's sell
             // time and schedules; all other goods get Good.
             if (position.Good is Data.Model.Base.ITimeable)
                 return new Timable(position, operationTime, servicePoint, cashier, payer, place);
             else
                 return new Good(position, operationTime, servicePoint, cashier, payer, place);
         }
     }
 }
