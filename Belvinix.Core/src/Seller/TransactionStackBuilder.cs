/*
 * Maps each StockName to the builder that writes a sale of that kind of good into a
 * TransactionStack. Sell looks up the builder and calls it through ITransactionBuilder, which
 * queues any extra database action and then runs the typed Build. Ticket-like goods pass
 * everything to SellTicketForDeposit.Sell, and abonement-like goods pass everything to
 * SellAbonementForDeposit.Sell. Gear uses the generic path, which starts a master transaction and
 * then posts additions, payments and goods in that order. The static Default instance is filled in
 * the static constructor, and any later Register call on it changes that one shared table.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Seller;

namespace Belvinix.Core.Seller
{
    /// <summary>
    /// Строитель TransactionStack'ов
    /// </summary>
    public class TransactionStackBuilder
    {
        /// <summary>
        /// Builds no transactions itself; it gathers the resolver's values and forwards them in one
        /// call.
        /// </summary>
        private class CountTicketTransactionBuilder : TransactionBuilder<ICountTicketParameterResolver>
        {
            /// <summary>
            /// Создание транзакций при продаже билетов
            /// </summary>
            public override void Build(TransactionStack ts, ICountTicketParameterResolver resolver)
            {
                var sp = resolver.ServicePoint();
                var client = resolver.Client();
                var pd = resolver.PayData();
                // The same pay sequence is searched twice: with Money through First, and with
                // Bonus through FirstOrDefault. Only the Bonus lookups, here and for additions,
                // may come back null.
                var payData = SellerExtensions.First<PayData, Data.Model.MoneyStocks.Money>(pd);
                var additionData = SellerExtensions.FirstOrDefault<AmountData, Data.Model.MoneyStocks.Bonus>(resolver.AddData());
                // This throws InvalidOperationException when the resolver yields no discount.
                var discountData = resolver.DiscountData().First();
                var optionalPayData = SellerExtensions.FirstOrDefault<PayData, Data.Model.MoneyStocks.Bonus>(pd);

                // A missing bonus payment or bonus addition is passed as amount 0 with its flag
                // set to false. For example, with no bonus payment, optionalPayData is null, so 0
                // and false are sent. The bonus stock cast gets null through the ?. operator.
                SellTicketForDeposit.Sell(ref ts, resolver.OperationTime(), sp, client,
                    (Data.Model.Ticket.CountTicketTypeStock)resolver.GoodData().First().AccountStock,
                    resolver.Cost(), resolver.SellTime(), resolver.TimingSchedules(), 
                    (Data.Model.MoneyStocks.Money)payData.AccountStock, payData.Amount,
                    discountData.Source, discountData.ServicePointDiscount, discountData.ClientDiscount, discountData.Amount,
                    (Data.Model.MoneyStocks.Bonus)additionData?.AccountStock, resolver.Payer(),
                    optionalPayData != null ? optionalPayData.Amount : 0,
                    additionData != null ? additionData.Amount : 0,
                    optionalPayData != null,
                    additionData != null,
                    resolver.IsOffline(), resolver.CheckDetail()
                    );
            }
        }

        /// <summary>
        /// Same flow as the ticket builder, but it also forwards AbonementAmount, the money
        /// payment's Overdraft and OverdraftPolitics fields, and Init.
        /// </summary>
        private class AbonementTransactionBuilder : TransactionBuilder<IAbonementParameterResolver>
        {
            /// <summary>
            /// Создание транзакций при продаже абонементов
            /// </summary>
            public override void Build(TransactionStack ts, IAbonementParameterResolver resolver)
            {
                var sp = resolver.ServicePoint();
                var client = resolver.Client();
                var pd = resolver.PayData();
                var payData = SellerExtensions.First<PayData, Data.Model.MoneyStocks.Money>(pd);
                var additionData = SellerExtensions.FirstOrDefault<AmountData, Data.Model.MoneyStocks.Bonus>(resolver.AddData());
                var discountData = resolver.DiscountData().First();
                var optionalPayData = SellerExtensions.FirstOrDefault<PayData, Data.Model.MoneyStocks.Bonus>(pd);

                // The optional bonus values follow the same rule as for tickets: amount 0 and flag
                // false when absent.
                SellAbonementForDeposit.Sell(ref ts, resolver.OperationTime(), sp, client,
                    (Data.Model.Abonements.AbonementTypeStock)resolver.GoodData().First().AccountStock,
                    resolver.Cost(), resolver.SellTime(), resolver.AbonementAmount(),resolver.TimingSchedules()
                    , (Data.Model.MoneyStocks.Money)payData.AccountStock, payData.Amount,
                    payData.Overdraft,payData.OverdraftPolitics,
                    discountData.Source, discountData.ServicePointDiscount, discountData.ClientDiscount, discountData.Amount,
                    (Data.Model.MoneyStocks.Bonus)additionData?.AccountStock, resolver.Payer(),
                    optionalPayData != null ? optionalPayData.Amount : 0,
                    additionData != null ? additionData.Amount : 0,
                    optionalPayData != null,
                    additionData != null,
                    resolver.IsOffline(), resolver.CheckDetail(),
                    resolver.Init()
                    );
            }
        }

        /// <summary>
        /// Построитель в стиле Template Method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private abstract class AstractTransactionBuilder<T> : TransactionBuilder<T>
            where T : IParameterResolver
        {
            protected abstract void BuildInternal(TransactionStack ts, T resolver);

            /// <summary>
            /// Because this method is sealed, subclasses can change what each step posts but not
            /// the order of the steps. The master transaction is started first. Additions are then
            /// posted before payments, so an addition to a client stock is in the stack before any
            /// payment is taken from it.
            /// </summary>
            public sealed override void Build(TransactionStack ts, T resolver)
            {
                // A check detail whose id is 0 is treated as having no id, so null is passed as
                // the id while the object itself is still passed. When Place() returns null, the
                // stack's CurrentPlace is used instead.
                var checkDetail = resolver.CheckDetail();
                //Газуем
                TransactionController.StartMasterTransaction(ts,
                    resolver.ServicePoint(),
                    resolver.ServicePoint().SuperAccount,
                    resolver.Client(), 
                    resolver.Place() ?? ts.CurrentPlace,
                    resolver.OperationTime(),
                    resolver.IsOffline(),
                    checkDetail != null && checkDetail.CheckDetailId != 0 ? (int?) checkDetail.CheckDetailId : null,
                    checkDetail);

                //Строим пришедшее
                BuildAdds(ts, resolver);

                //Строим оплату
                BuildPays(ts, resolver);

                //строим продажи
                BuildGoods(ts, resolver);
            }

            /// <summary>
            /// Создание транзакций при поступлении денег и прочего добра(процессинг)
            /// </summary>
            protected virtual void BuildAdds(TransactionStack ts, T resolver)
            {
                var sp = resolver.ServicePoint();
                var client = resolver.Client();
                foreach (var addData in resolver.AddData())
                {
                    // Additions look up their destination with CheckRightParam.None, while
                    // payments use CheckRightParam.Payer.
                    var destination = addData.AccountStock.GetSellDestination(client, sp, CheckRightParam.None);
                    // Each addition takes two steps: OneSided, with null as its source, puts the
                    // amount into the service point's stock, and DoubleSided then moves that same
                    // amount on to the client's stock. For example, an addition of 50 gives +50 to
                    // the service point stock, then a transfer of 50 from that stock to the client
                    // stock.
                    TransactionController.OneSided(ts, null, destination.FoundSpStock, addData.Amount);
                    TransactionController.DoubleSided(ts, destination.FoundSpStock, destination.FoundClientStock, addData.Amount);
                }
            }

            /// <summary>
            /// Создание транзакций для списания денег с клиента
            /// </summary>
            protected virtual void BuildPays(TransactionStack ts, T resolver)
            {
                var sp = resolver.ServicePoint();
                foreach (var payData in resolver.PayData())
                {
                    var destination = payData.AccountStock.GetSellDestination(resolver.Client(), sp,
                        CheckRightParam.Payer);
                    // Money moves in the opposite direction to goods: from the client's stock to
                    // the service point's stock, for each payment entry.
                    TransactionController.DoubleSided(ts, destination.FoundClientStock, destination.FoundSpStock, payData.Amount); 
                }
            }
            /// <summary>
            /// Создание транзакций для продажи товаров пользователям
            /// </summary>
            protected virtual void BuildGoods(TransactionStack ts, T resolver)
            {
                foreach (var goodData in resolver.GoodData())
                {
                    var destination = goodData.AccountStock.GetSellDestination(resolver.Client(), resolver.ServicePoint(), CheckRightParam.None);
                    // ProcessSell runs on the client's stock before the transfer for that good is
                    // added to the stack.
                    destination.FoundClientStock.ProcessSell(resolver);
                    TransactionController.DoubleSided(ts, destination.FoundSpStock, destination.FoundClientStock, goodData.Amount);
                }
            }
        }

        /// <summary>
        /// Построитель для простых транзакций(базовой сущности без параметров)
        /// </summary>
        private sealed class SimpleTransactionBuilder : AstractTransactionBuilder<IParameterResolver>
        {
            protected override void BuildInternal(TransactionStack ts, IParameterResolver resolver)
            {
            }
        }

        /// <summary>
        /// One builder per StockName; a single builder instance can serve several names.
        /// </summary>
        private readonly Dictionary<StockName, ITransactionBuilder> _builders = new Dictionary<StockName, ITransactionBuilder>();

        /// <summary>
        /// Регистрирует построитель транзакций
        /// </summary>
        /// <typeparam name="T">тип resolver'а</typeparam>
        /// <param name="builder">Построитель для заданного типа товара</param>
        /// <param name="good">тип товара, для которого регистрируется построитель</param>
        public void Register<T>(StockName good, TransactionBuilder<T> builder)
            where T : IParameterResolver
        {
            // Registering a name a second time replaces the earlier builder.
            _builders[good] = builder;
        }

        /// <summary>
        /// Возвращает построитель транзакций для заданного типа товара
        /// </summary>
        /// <param name="good">тип товара для которого необходимо построитель</param>
        /// <returns>построитель транзакций</returns>
        public ITransactionBuilder Get(StockName good)
        {
            // Throws KeyNotFoundException for a StockName that has no registered builder.
            return _builders[good];
        }

        public void Sell<T>(StockName good, TransactionStack ts, T resolver)
            where T : IParameterResolver
        {
            // The builder is chosen by good alone; T is used only at compile time. The resolver
            // must implement the resolver type the chosen builder expects, or the cast in
            // TransactionBuilder fails.
            Get(good).Build(ts, resolver);
        }

        private static readonly TransactionStackBuilder _default;

        static TransactionStackBuilder()
        {
            _default = new TransactionStackBuilder();
            // These two instances are shared by several stock names. They keep no state between
            // calls.
            var ct = new CountTicketTransactionBuilder();
            var ab = new AbonementTransactionBuilder();

            //типы товаров тут - никак не зашиты в системе.
            _default.Register(StockName.Ticket, ct);
            _default.Register(StockName.CountTicket, ct);
            _default.Register(StockName.Season, ab);
            _default.Register(StockName.Contribution, ab);

            // Gear only needs a plain IParameterResolver, because the generic path reads nothing
            // else.
            _default.Register(StockName.Gear, new SimpleTransactionBuilder());

            // призы правил обработки транзакций (CheckTransactionProcessingRule.ToResolver)
            _default.Register(StockName.Abonement1Zone30Days, ab);
            _default.Register(StockName.Abonement1Zone30DaysExtended, ab);
            // The two minute-based abonements use the ticket builder, while the two 30-day
            // abonements above use the abonement builder.
            _default.Register(StockName.Abonement1Zone420Minutes, ct);
            _default.Register(StockName.Abonement1Zone720Minutes, ct);
            
        }

        /// <summary>
        /// Построитель по умолчанию!
        /// </summary>
        public static TransactionStackBuilder Default
        {
            // Returns the shared instance built once in the static constructor.
            get { return _default; }
        }
    }
}
