/*
 * Supplies sale parameters as lambdas that return values fixed when the object is built, so one
 * known sale can be fed to builders that read every parameter through a Func property. The base
 * class wraps the single good and the single payment in one-element sequences, and leaves
 * additions, extra database actions and check detail empty. The nested Good layer adds cost,
 * discount and payer, and Timable adds sell time and timing schedules on top. Resolve wraps the
 * stock with amount 1 and returns a Timable, so the result can also be used as an
 * IGoodParameterResolver and an ITimeableParameterResolver.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Seller.ParameterResolvers
{
    /// <summary>
    /// Реализация IParameterResolver с полями, заданными в конструкторе!
    /// </summary>
    public abstract class ConstantParameterResolver : IParameterResolver
    {
        /// <summary>
        /// Each argument is captured by a closure, so every later call to a getter returns the same
        /// object that was passed here; nothing is read again.
        /// </summary>
        protected ConstantParameterResolver(ServicePoint servicePoint, SuperAccount client, 
            DateTime operationTime, AmountData goodData, PayData payData, bool isOffline,
            Geography place)
        {
            OperationTime = () => operationTime;
            ServicePoint = () => servicePoint;
            Client = () => client;
            IsOffline = () => isOffline;
            // A null goodData still gives a sequence with one null element, not an empty one; the
            // same holds for payData on the next line.
            GoodData = () => new[] {goodData};
            PayData = () => new[] {payData};
            AddData = () => new AmountData[0];
            // The property itself is left null rather than set to a lambda; the non-generic
            // TransactionBuilder.Build checks for that and then queues no extra database action.
            AdditionalActions = null;
            Place = () => place;
            // With a null check detail, AstractTransactionBuilder passes null both as the check
            // detail and as its id.
            CheckDetail = () => null;
        }

        public Func<DateTime> OperationTime { get; private set; }
        public Func<ServicePoint> ServicePoint { get; private set; }
        public Func<SuperAccount> Client { get; private set; }
        public Func<bool> IsOffline { get; private set; }
        public Func<IEnumerable<AmountData>> GoodData { get; private set; }
        public Func<IEnumerable<PayData>> PayData { get; private set; }
        public Func<IEnumerable<AmountData>> AddData { get; private set; }
        public Func<Action<DbManager>> AdditionalActions { get; private set; }
        public Func<Geography> Place { get; private set; }
        public Func<ICheckDetailId> CheckDetail { get; private set; }

        public static IParameterResolver Resolve(AccountStock good, ServicePoint servicePoint,
            SuperAccount client,
            DateTime operationTime, PayData payData, bool isOffline,
            Geography place, decimal cost, DiscountData discountData, SuperAccount payer, DateTime? sellTime,
            List<Data.Model.Base.TimingSchedule> timingSchedules)
        {
            // The stock always goes in with 1 as the amount, so the resolver carries exactly one
            // good entry.
            var good1 = new AmountData(good, 1);
            return new Timable(servicePoint, client, operationTime, good1, payData, isOffline, place,
                cost, discountData, payer, sellTime, timingSchedules);
        }

        private class Good : ConstantParameterResolver, IGoodParameterResolver
        {
            public Good(
                ServicePoint servicePoint, SuperAccount client, 
                DateTime operationTime, 
                AmountData goodData, PayData payData, bool isOffline, 
                Geography place,
                decimal cost, DiscountData discountData, SuperAccount payer)
                : base(servicePoint, client, operationTime, goodData, payData, isOffline, place)
            {
                Cost = () => cost;
                // Unlike goods and payments, a null discount gives an empty sequence. The ticket
                // and abonement builders call First on this sequence, so selling through them
                // needs a non-null discount.
                DiscountData = () => discountData != null ? new[] {discountData} : new DiscountData[0];
                // A null payer falls back to Client(), which returns the client given to the
                // constructor.
                Payer = () => payer ?? Client();;
            }

            public Func<decimal> Cost { get; private set; }
            public Func<IEnumerable<DiscountData>> DiscountData { get; private set; }
            public Func<SuperAccount> Payer { get; private set; }
        }

        private class Timable : Good, ITimeableParameterResolver
        {
            public Timable(
                ServicePoint servicePoint, SuperAccount client, 
                DateTime operationTime, AmountData goodData, PayData payData,
                bool isOffline, Geography place,
                decimal cost,  
                DiscountData discountData, SuperAccount payer,
                DateTime? sellTime, List<Data.Model.Base.TimingSchedule> timingSchedules)
                : base(servicePoint, client, operationTime, goodData, payData, isOffline, place, cost, discountData, payer)
            {
                // The getter never returns null even though its type is nullable: a null sellTime
                // yields operationTime instead.
                SellTime = () => sellTime ?? operationTime;
                // The list is handed out as the same reference that was passed in, and it can be
                // null.
                TimingSchedules = () => timingSchedules;
            }

            public Func<DateTime?> SellTime { get; private set; }
            public Func<List<TimingSchedule>> TimingSchedules { get; private set; }
        }
    }
}
