using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access.Properties;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Agreements;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Класс PriceManager.
    /// </summary>
    /// <remarks>
    /// Представлен в виде одиночки.
    /// </remarks>
    public abstract class PriceManager
    {
        #region static members
        /// <summary>
        /// Инстанс <see cref="PriceManager"/>, используемый по умолчанию для расчётных операций.
        /// </summary>
        public static PriceManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// The instance is created on first use through TypeAccessor, so the abstract class gets a
        /// generated concrete type; Lazy makes that creation thread-safe.
        /// </summary>
        private static readonly Lazy<PriceManager> _instance =
            new Lazy<PriceManager>(() => TypeAccessor.CreateInstance<PriceManager>());

        private static Lazy<BaseTariffAccessor> _baseTariffAccessor =
            new Lazy<BaseTariffAccessor>(() => BaseTariffAccessor.CreateInstance());

        /// <summary>
        /// Определяет нужно ли использовать отсеки времени в расчетах цены
        /// в зависимости от типа товара
        /// <example>Для зон всегда используются отсечки, в отличие от Прочего</example>
        /// </summary>
        /// <param name="good"></param>
        /// <returns>True - если отсечки нужны</returns>
        public static bool ShouldUseTimeStops(Category good)
        {
            // Only these categories are shifted by booked spans and client time stops in
            // Calculate; every other good is priced over the raw period.
            return good is PaidZone ||
                   good is ProcatCategory ||
                   good is Model.Packets.PacketType ||
                   good is Model.Resources.Resource;
        }
        #endregion static members

        #region public members

        /// <summary>
        /// Базовый метод расчёта стоимости (т.е. без учёта цены)
        /// для любого категории учёта.
        /// </summary>
        /// <param name="stock">Категория учёта.</param>
        /// <returns>Стоимость категории учёта.</returns>
        public virtual PriceStack Calculate([NotNull] Category stock)
        {
            var context = InitPriceContext(stock, null, null, Decimal.One);

            return Calculate(context);
        }

        private PriceContext InitPriceContext(
            Category good, PayMean payMean, DayType dayType, decimal count)
        {
            return InitPriceContext(good, payMean, dayType, count, default(DateTime),
                default(DateTime), default(DateTime), null);
        }

        /// <summary>
        /// Указывает следует ли применять отсечки при расчетах
        /// </summary>
        /// <param name="good">Товар</param>
        /// <param name="from">Начало периода для расчета</param>
        /// <param name="to">Конец периода для расчета</param>
        /// <param name="time">Текущее время для расчета</param>
        /// <param name="client">Аккаунт (если нужно учесть доп стоимость по таймстопу клиента)</param>
        /// <returns>Контекст расчетов</returns>
        public PriceContext InitPriceContext(Category good,
            PayMean payMean, DayType dayType, decimal count,
            DateTime from, DateTime to, DateTime time, SuperAccount client)
        {
            return InitPriceContext(good, payMean, dayType, count, from, to, time, client,
                ShouldUseTimeStops(good));
        }

        /// <summary>
        /// Расчет стоимости
        /// </summary>
        /// <param name="good">Товар</param>
        /// <param name="payMean">Стратегия оплаты</param>
        /// <param name="dayType">День расчетов</param>
        /// <param name="count">Количество товара</param>
        /// <param name="from">Начало периода расчетов</param>
        /// <param name="to">Конец периода (если null - currentTime)</param>
        /// <param name="time">Время расчета (если null - currentTime)</param>
        /// <param name="client">Клиент, который покупает товар</param>
        /// <returns></returns>
        public PriceContext InitPriceContext(Category good,
            PayMean payMean, DayType dayType, decimal count,
            DateTime from, DateTime to, DateTime time, SuperAccount client, bool useTimeStops)
        {
            if (good == null)
                throw new PriceManagerException(Resources.PriceManager_GoodIsNotSet);
            if (payMean == null)
            {
                var curr = SkiObjectsHelper.Currency;
                if (curr == null)
                    throw new PriceManagerException(Resources.PriceManager_NoDefaultCurrency);
                payMean = curr;
            }
            // A default DateTime means "not given": time falls back to now, and both ends of the
            // period fall back to time, so an empty period collapses to one instant.
            time = (time == default(DateTime)) ? DateTimeExtensions.Now : time;
            to = (to == default(DateTime)) ? time : to;
            from = (from == default(DateTime)) ? time : from;
            var a = good as AbonementType;
            // A pass with an empty period gets its default length, e.g. DefaultAmountInMinutes 90
            // with from 10:00 gives to 11:30; DenyAmount keeps the period empty.
            if (a != null && !a.DenyAmount  && from == to)
            {
                to = from.AddMinutes((double)a.DefaultAmountInMinutes);
            }
            var context = TypeAccessor.CreateInstanceEx<PriceContext>();
            // The calendar is always taken for time, even when the caller passes its own dayType.
            context.Calendar = SkiObjectsHelper.GetCalendarForDate(time);
            if (dayType == null)
            {
                var dt = SkiObjectsHelper.DayTypeByDate(time);
                if (dt == null)
                    throw new PriceManagerException(Resources.PriceManager_NoCalendarIsSet);
                dayType = dt;
            }
            context.Count = count;
            context.Day = dayType;
            context.Good = good;
            context.Pay = payMean;
            context.From = from;
            context.Time = time;
            context.To = to;
            context.Begin = context.From;
            context.UseTimeStops = useTimeStops;
            // A caller-supplied dayType is kept only for an instant calculation; once the period
            // differs from time, the day type is re-read from the date of time, and may be null
            // here.
            if (context.From != context.Time || context.To != context.Time)
                context.Day = SkiObjectsHelper.DayTypeByDate(context.Time);
            // Tags are loaded here, so the context must be built after the client's stocks and
            // agreements are available.
            ApplyClient(client, context, true);
            return context;
        }
        #endregion public members

        /// <summary>
        /// Устанавливает, или сбрасывает клиент в <see cref="PriceContext"/> расчета цены
        /// </summary>
        /// <param name="client">Новый клиент</param>
        /// <param name="context">Контекст расчетов</param>
        /// <param name="loadTags">Определяет, требуется ли переинициализация тэгов в случае установки новго аккаунта</param>
        public void ApplyClient(SuperAccount client, PriceContext context, bool loadTags)
        {
            // Setting the same client again is a no-op and does not reload tags.
            if (client != null && client.Equals(context.Client))
                return;
            // A context is bound to at most one client: replacing it, or clearing it to null,
            // throws; a context without a client can still be given one.
            if (context.Client != null && !context.Client.Equals(client))
                throw new InvalidOperationException("Попытка сменить клиента в контексте расчета стоимости");
            context.Client = client;
            if (client == null) return;
            if (loadTags)
                this.LoadTags(context, client);
            context.ClientCategory = client.ClientCategory;
        }

        /// <summary>
        /// Загружает тэги тарифа для аккаунта
        /// </summary>
        /// <param name="pc">Контекст расчета цены</param>
        /// <param name="client"></param>
        public PriceContext LoadTags(PriceContext pc, SuperAccount client)
        {
            // Tags come only from committed tags, from single tag stocks, from stocks that hold
            // several tags, and from active agreements as of the context time; a client that is
            // not operatable adds none.
            if (client.IsOperatable)
            {
                client.AccountStocks.Where(a => a is IAccountTag && ((a as IAccountTag).Tag).IsCommitted)
                    .Select(a => (IAccountTag)a).ToList().ForEach(a => pc.Tags.Add(a));

                client.AccountStocks.OfType<IEnumerable<IAccountTag>>().ToList().ForEach(e =>
                    e.Where(a => a.Tag.IsCommitted).ToList().ForEach(a => pc.Tags.Add(a)));
                client.Agreements.Where<Agreement>(a => a.IsActive)
                    .Select(a => a.GetTag(pc.Time))
                    .Where<IAccountTag>(a => a.Tag.IsCommitted)
                    .ToList()
                    .ForEach(a => pc.Tags.Add(a));
            }
            return pc;
        }

        /// <summary>
        /// Расчёт стоимости обекта категории учёта в соответствии с контекстом.
        /// В ходе расчётов обнуляется числовое поле и в него помещается результат этих расчётов.
        /// Для категорий учёта без прайса сам назначает прайс равный тому числовому полю, что было передано.
        /// </summary>
        /// <param name="context">Контекст рассчета цены.</param>
        /// <returns>Результат расчета.</returns>
        public PriceStack Calculate([NotNull] PriceContext context)
        {
            return Calculate(null, context);         
        }

        /// <summary>
        /// Базовый метод расчета стоимости, учитывающий задачную конфигурацию.
        /// </summary>
        /// <param name="db"><see cref="DbManager"/> для контроля транзакционности.</param>
        /// <param name="context">Контекст расчёта.</param>
        /// <param name="throwException">Бросает исключение, если не найден тариф для расчета. В противном случае - null</param>
        /// <returns>Результат расчёта.</returns>
        public virtual PriceStack Calculate(DbManager db, [NotNull] PriceContext context, bool throwException = true)
        {
            // A non-negative FixedAmount overrides every tariff, so a negative value is what turns
            // the tariff lookup on.
            if (context.FixedAmount >= 0)
            {
                var fixedRes = PriceStack.CreateInstance(true, context.FixedAmount);
                fixedRes.Count = context.Count;
                return fixedRes;
            }
            // Currency paid with currency is priced one to one: the amount equals the count.
            if (context.Good is Currency && context.Pay is Currency)
            {
                var calcuatedCurrency = PriceStack.CreateInstance(true, context.Count);
                calcuatedCurrency.Count = context.Count;
                return calcuatedCurrency;
            }
            // With a DbManager the tariff is read in that connection, so the lookup sees the
            // caller's transaction.
            var baseTariff = db != null
                ? _baseTariffAccessor.Value.Select(db, context.Good.Id, context.Pay.Id)
                : _baseTariffAccessor.Value.Select(context.Good.Id, context.Pay.Id);
            if (baseTariff == null && throwException)
                throw new PriceManagerException(
                    String.Format(
                        Resources.PriceManager_Calculate_NoTariffFor_0_and_1,
                        context.Good != null ? context.Good.Name : context.Good.ToString(),
                        context.Pay.Name));
            if (baseTariff == null)
                return null;
            // The period end is saved because time stops cut context.To in place; the finally
            // block restores it even if the tariff throws, so the caller's context keeps its
            // original period.
            DateTime curEndTime = context.To;
            if (context.UseTimeStops && context.From != context.To)
            {
                IEnumerable<ISpan> spans = BookingAccessor.CreateInstance().GetSpans(context.Good, context.From,
                                                                  context.To);
                if (context.Client != null && context.Client.IsCommitted)
                {
                    List<SuperAccountTimeStop> spans2 =
                        BookingAccessor.CreateInstance().GetSpans(context.Client.Id, context.From,
                                             context.To, context.Good.StockType, context.Good.Id);
                    spans = spans.Concat(spans2);
                }
                // The summed booked and client spans are taken off the end, e.g. 10:00 to 11:00
                // with 15 minutes of stops prices to 10:45; the end never goes before the start.
                TimeSpan sumSpan = BookingSpan.GetSumSpan(spans, context.From, context.To);
                context.To = context.To.Subtract(sumSpan);
                context.To = context.To < context.From ? context.From : context.To;
            }
            try
            {
                PriceStack calculated = baseTariff.Calculate(context);
                return calculated;
            }
            finally
            {
                context.To = curEndTime;
            }
        }

        internal PriceContext InitPriceContext(PriceContext priceContext)
        {
            return (PriceContext)priceContext.Clone();
        }

        /// <summary>
        /// Расчет процентируемых значений цены
        /// По сути, с одной стороны метод работает как <see cref="Calculate(Belvinix.Core.Data.Model.Tariffs.PriceContext)"/>, поэтому
        /// подразумевается, что контекст был использован, а значит через него был рассчитан тариф, из которого можно вычислить процент от истоного расчета
        /// </summary>
        /// <param name="source">Контекст рассчета источника</param>
        /// <param name="context">Контекст применения тарифа к источнику</param>
        /// <param name="percentable">Процент (должен быть заранее инициализирован)</param>
        protected virtual PriceStack CalculatePercentable([NotNull] PriceStack source, [NotNull] PriceContext context,
            [NotNull] IPercentable percentable)
        {
            // The returned stack holds one entry with the computed charge, and source.Amount is
            // reduced by that charge.
            var result = Belvinix.Core.Data.Model.Tariffs.PriceStack.CreateInstance(false, 0);
            var pp = (PayMean)percentable;
            var baseTariff = BaseTariffAccessor.CreateInstance().Select(context.Good, pp);
            if (baseTariff == null)
                throw new PriceManagerException(String.Format(Resources.PriceManager_CalculatePercentable_NoTariffFor_0,
                    pp.Name));
            // A fresh context priced in the percentable pay mean reuses the period, day, count and
            // client of the original, so the tariff yields the percent or sum for that situation.
            var cntxt = InitPriceContext(context.Good, pp, context.Day,
                context.Count, context.From, context.To, context.Time, context.Client, context.UseTimeStops);
            decimal value = baseTariff.Calculate(cntxt).Amount;
            // A percent value above 100 is capped at 100.
            if (percentable.IsPercent)
                value = value > 100 ? 100 : value;
            decimal amount =
                PriceCalculator.Round(this.GetAppliedPercentableValue(source.Amount, percentable, value), baseTariff.Extension.Round);
            result.Add(new PriceStack.Entry
            {
                Count = 1,
                Amount = amount
            });
            source.Amount -= result.Amount;
            return result;
        }

        /// <summary>
        /// Метод для рассчета процентной стоимости в соответствии с переданным контекстом и процентом
        /// </summary>
        /// <param name="priceContext">Контекст рассчетов</param>
        /// <param name="percentable">Процent, подлежащий обработке</param>
        /// <remarks>Стоимость считается от укзанного товара</remarks>
        public virtual PriceStack CalculatePercentable(PriceContext priceContext,
             [NotNull] IPercentable percentable)
        {
            var stack = Calculate(priceContext);
            return this.CalculatePercentable(stack, priceContext, percentable);
        }

        /// <summary>
        /// Метод обработки скидки, переданной в рассчете
        /// </summary>
        /// <param name="source">Результат первоначального рассчета</param>
        /// <param name="context">Контекст, в котором был произведен рассчет, использующий скидку</param>
        /// <param name="discount">Скида, подлежащая рассчету</param>
        /// <param name="discountPriceContext">Сгенерированный контекст рассчета скидки
        /// Полезно, если требуется просчитать продолжительность продления предмета (см <see cref="MinutePricingHelper.ApplyDiscount"/>)</param>
        public virtual PriceStack CalculateDiscount([NotNull] PriceStack source, [NotNull] PriceContext context, [NotNull] DiscountType discount, out PriceContext discountPriceContext)
        {
            // The discount acts as the pay mean, so the discount size comes from the tariff of
            // this good in that discount.
            var discountTariff = _baseTariffAccessor.Value.Select(context.Good, discount);
            if (discountTariff == null)
                throw new PriceManagerException(String.Format(Resources.PriceManager_CalculateDiscount_NoTariffForDiscount_0, discount.Name));

            #region 6920 Скидки на продление.
            //это надо для расчета конечного времени посещений, продленных со скидкой
            discountPriceContext = InitPriceContext(context.Good, discount, context.Day,
                Decimal.One, context.From, context.To, context.From, context.Client, context.UseTimeStops);
            #endregion

            #region 4100 скидки для перс.карт - тэги, которые уже на аккаунте
            //сюда руки не прикладывать!
            foreach (AccountTagDataObject accountTagDataObject in context.Tags)
            {
                discountPriceContext.Tags.Add(accountTagDataObject);
            }
            #endregion
            decimal value;
            var calculated = discountTariff.Calculate(discountPriceContext);
            value = calculated.Amount;
            if (discount.IsPercent)
                value = value > 100 ? 100 : value;
            // The discount is rounded by its tariff and capped at the source amount, so
            // source.Amount never goes below zero here; e.g. 1000 with 15% leaves 850 and returns
            // 150.
            decimal amnt = PriceCalculator.Round(this.GetAppliedPercentableValue(source.Amount, discount, value), discountTariff.Extension.Round);
            calculated.Amount = amnt;
            if (calculated.Amount > source.Amount)
                calculated.Amount = source.Amount;
            source.Amount -= calculated.Amount;
            return calculated;
        }

        /// <summary>
        /// Метод для рассчета предоставляемой скидки по категории учета
        /// </summary>
        /// <param name="good">Категория учета, на которую распространяется скидка</param>
        /// <param name="discount">Тип скидки</param>
        public virtual PriceStack CalculateDiscount(Category good, [NotNull] DiscountType discount)
        {
            var ctx = InitPriceContext(good, null, null, Decimal.One);
            var stack = Calculate(ctx);
            PriceContext ctx2;
            return this.CalculateDiscount(stack, ctx, discount, out ctx2);
        }

        /// <summary>
        /// Применяет процентируемое значение 
        /// </summary>
        public decimal GetAppliedPercentableValue(decimal sourceAmount, IPercentable percentable, decimal percentValue)
        {
            #region Процентируемое
            decimal percentValue2 = percentValue;
            decimal result;
            // For a percent, result is sourceAmount * p / 100 with p capped at 100, e.g. 2000 and
            // 7.5 give 150; otherwise the value is taken as an absolute sum and sourceAmount is
            // ignored.
            if (percentable.IsPercent)
            {
                percentValue2 = percentValue > 100 ? 100 : percentValue;
                result = (((decimal) sourceAmount*percentValue2)/100);
            }
            else
            {
                result = percentValue2;
            }
            #endregion
 
            return result;
        }


        /// <summary>
        /// Статический метод для расчета скидки, предоставляемой по дисконтеру клиента
        /// </summary>
        /// <param name="sourceAmount">Первоначальная стоимость счета</param>
        /// <param name="discountType">Тип дисконтера</param>
        /// <param name="discountValue">значение скидки</param>
        public static decimal GetDiscountAmount(decimal sourceAmount, DiscountType discountType, decimal discountValue)
        {
            // Goes through the shared instance, so it reflects any override of
            // GetAppliedPercentableValue in the generated type.
            return Instance.GetAppliedPercentableValue(sourceAmount, discountType, discountValue);
        }
        
        /// <summary>
        /// Расчёт стоимости обекта категории учёта в соответствии с контекстом для расчёта по-умолчанию.
        /// </summary>
        /// <param name="accountStock">Объект категории учёта зачисленный на счёт.</param>
        public virtual PriceStack Calculate([NotNull]AccountStock accountStock)
        {
            var context = this.InitPriceContext(accountStock.StockCategory, null, null, Decimal.One);
            return this.Calculate(context);
        }

        /// <summary>
        /// Расчёт стоимости скидки для категории учёта (исходя из прайса категории учёта).
        /// </summary>
        /// <param name="accountStock">Объект категории учёта зачисленный на счёт.</param>
        /// <param name="discount">Прайс-скидка для расчёта.</param>
        /// <returns></returns>
        public virtual PriceStack CalculateDiscount(
            [NotNull] AccountStock accountStock, [NotNull] DiscountType discount)
        {
            return CalculateDiscount(accountStock.StockCategory, discount);
        }
    }
}
