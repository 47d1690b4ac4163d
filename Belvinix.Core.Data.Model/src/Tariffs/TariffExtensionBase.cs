using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// Узел дерева тарифных расширений. Лист задаёт цену (разрешено, сумма, кредит...), узел с дочерними расширениями
    /// выбирает ветку: каждое дочернее расширение проверяет своё условие (тип дня, интервал, категория, тег...)
    /// </summary>
    [TableName("TariffExtension")]
    [MapField("TariffExtensionId", "Id")]
    [MapField("TagId", "Tag.Id")]
    [InheritanceMapping(Code = ExtensionType.None, Type = typeof(TariffExtension), IsDefault = true)]
    [InheritanceMapping(Code = ExtensionType.Day, Type = typeof(DayTariffExtension))]
    [InheritanceMapping(Code = ExtensionType.Schedule, Type = typeof(ScheduleTariffExtension))]
    [InheritanceMapping(Code = ExtensionType.Tag, Type = typeof(AccountTagTariffExtension))]
    [InheritanceMapping(Code = ExtensionType.ClientCategory, Type = typeof(ClientCategoryTariffExtension))]
    [InheritanceMapping(Code = ExtensionType.PlaceType, Type = typeof(PlaceTypeTariffExtension))]
    public abstract class TariffExtensionBase : Stock, IPrice, IEnumerable<TariffExtensionBase>
    {
        /// <summary>Тип расширения</summary>
        public enum ExtensionType
        {
            None = 0,
            Day = 1,
            Schedule = 2,
            Tag = 3,
            /// <summary>Числовой тег (то же, что Tag)</summary>
            Number = Tag,
            ClientCategory = 4,
            PlaceType = 5,
        }

        private readonly StockList<TariffExtensionBase> _extensions = new StockList<TariffExtensionBase>();

        [MapField("ExtensionType", IsInheritanceDiscriminator = true)]
        public abstract ExtensionType Type { get; set; }

        [Nullable]
        public abstract int? TariffId { get; set; }

        private int? _parentId;

        /// <summary>Родительское расширение (Id): у добавленного в дерево - Id его родителя</summary>
        [MapField("ParentTariffExtensionId"), Nullable]
        public int? ParentId
        {
            get { return Parent != null ? Parent.Id : _parentId; }
            set { _parentId = value; }
        }

        [Parameter(true), MapField("Enable")]
        public abstract bool Enabled { get; set; }
        public abstract bool Allow { get; set; }
        public abstract decimal Amount { get; set; }
        public abstract decimal AttendantAmount { get; set; }
        public abstract decimal Overdraft { get; set; }
        public abstract decimal Min { get; set; }
        public abstract decimal Max { get; set; }
        [Parameter(1.0)]
        public abstract decimal Coeff { get; set; }
        public abstract int Round { get; set; }
        public abstract OrderOfPayments OrderOfPayments { get; set; }
        public abstract bool IsCompletePay { get; set; }
        public abstract bool CanAddBonus { get; set; }
        /// <summary>Тег (для расширения по числовому тегу)</summary>
        public abstract Tag Tag { get; set; }

        /// <summary>Порог числового тега</summary>
        public abstract int Number { get; set; }

        /// <summary>Тариф</summary>
        [MapIgnore]
        public BaseTariff Tariff { get; set; }

        /// <summary>Родительское расширение</summary>
        [MapIgnore]
        public TariffExtensionBase Parent { get; set; }

        /// <summary>Дочерние расширения</summary>
        [MapIgnore]
        public StockList<TariffExtensionBase> Extensions
        {
            get { return _extensions; }
        }

        /// <summary>Дочернее расширение по номеру</summary>
        [MapIgnore]
        public TariffExtensionBase this[int index]
        {
            get { return _extensions[index]; }
        }

        /// <summary>Включить расширение и всё его дерево: цена считается и разрешена в любой ветке</summary>
        public void Enable()
        {
            Enabled = true;
            Allow = true;
            foreach (var e in Extensions)
                e.Enable();
        }

        /// <summary>Добавить дочернее расширение</summary>
        public void Add(TariffExtensionBase extension)
        {
            extension.Parent = this;
            extension.Tariff = Tariff;
            _extensions.Add(extension);
        }

        [MapIgnore]
        public virtual string Description
        {
            get { return string.Format(Properties.Resources.TariffExtensionBase_Description_Price, Amount); }
        }

        /// <summary>Рассчитать стоимость по ветке этого расширения; корень дерева считает и повременную цену периода</summary>
        public void Calculate(TariffExtensionBase ext, BaseTariff tariff, PriceContext context, PriceStack price)
        {
            if (!Enabled)
                return;
            CalculatePrice(ext ?? this, tariff, context, price);
            if (ParentId == null)
                CalculateTime(tariff, context, price);
        }

        /// <summary>
        /// Повременная цена (количество 0 за период): её количество - минуты от From + FromShift до To; по расписанию они
        /// разбиваются по интервалам, в которые попадают, по строке на интервал (минуты, сумма по шагам интервала). Период,
        /// целиком покрытый сдвигом (оплаченный абонементами), ничего не стоит. Цена с количеством остаётся как есть, тариф
        /// без расписания - со своей суммой
        /// </summary>
        private void CalculateTime(BaseTariff tariff, PriceContext context, PriceStack price)
        {
            context.IsTiming = context.IsTimeMarksSet = false;
            var from = context.From + context.FromShift;
            if (context.Count != 0 || context.From >= context.To)
                return;
            context.IsTiming = context.IsTimeMarksSet = true;
            context.TotalMinutes = (int)Math.Round(Math.Max(0, (context.To - from).TotalMinutes));
            if (from >= context.To)
            {
                price.Amount = 0;
                price.Details.ForEach(d => d.Amount = 0);
                return;
            }
            if (price.Details.All(d => d.Interval == null))
                return;

            var time = context.Time;
            var lines = new List<PriceStack.Entry>();
            var allow = true;
            while (from < context.To)
            {
                context.Time = from;
                var piece = PriceStack.CreateInstance(false, 0);
                CalculatePrice(this, tariff, context, piece);
                var line = piece.Details.LastOrDefault();
                allow = piece.Allow && line != null && line.Interval != null;
                if (!allow)
                    break;
                var to = from.Date.AddMinutes(Math.Min(line.Interval.End, 24 * 60));
                to = to < context.To ? to : context.To;
                // Интервал, продолжающийся за полночь (тот же интервал следующих суток), остаётся одной строкой
                var last = lines.LastOrDefault();
                if (last != null && Equals(last.Interval, line.Interval))
                    line = last;
                else
                    lines.Add(line);
                line.Count += (decimal)(to - from).TotalMinutes;
                from = to;
            }
            context.Time = time;
            lines.ForEach(l => l.Amount = StepsAmount(l.PriceItem, l.Count));

            price.Allow = allow;
            price.Amount = 0;
            price.Details.Clear();
            lines.ForEach(price.Add);
        }

        /// <summary>
        /// Стоимость минут в интервале: целые шаги по цене шага (остаток не больше допуска Delta не берётся; шаг 0 - один раз
        /// за интервал), в пределах Min/Max
        /// </summary>
        private static decimal StepsAmount(PriceItem item, decimal minutes)
        {
            var steps = 1m;
            if (item.Step > 0)
            {
                steps = Math.Floor(minutes / item.Step);
                if (minutes - steps * item.Step > item.Delta)
                    steps++;
            }
            return Limit(item.Min, item.Max, steps * item.Amount);
        }

        private static decimal Limit(decimal min, decimal max, decimal amount)
        {
            return Math.Max(min, max > 0 ? Math.Min(amount, max) : amount);
        }

        /// <summary>
        /// Лист: цена берётся из расширения. Узел: дочерние расширения перебираются, пока одно из них не остановит
        /// перебор (StopExtensions); не подошедшая ветка (StopBranch) не меняет цену
        /// </summary>
        protected virtual void CalculatePrice(TariffExtensionBase ext, BaseTariff tariff, PriceContext context, PriceStack price)
        {
            if (ext.Extensions.Count == 0)
            {
                price.Allow = ext.Allow;
                price.Amount = Limit(ext.Min, ext.Max, ext.Amount * ext.Coeff);
                price.Overdraft = ext.Overdraft;
                // Позиция тарифа: цена листа (в интервале расписания - цена одного шага)
                var item = PriceItem.CreateInstance();
                item.Amount = ext.Amount * ext.Coeff;
                item.Min = ext.Min;
                item.Max = ext.Max;
                price.Details.Add(new PriceStack.Entry { Count = context.Count, Amount = price.Amount, AttendantAmount = ext.AttendantAmount, PriceItem = item });
                return;
            }

            price.Allow = false;
            foreach (var child in ext.Extensions.ToList())
            {
                context.StopBranch = false;
                context.StopExtensions = false;
                var branch = PriceStack.CreateInstance(false, 0);
                child.Calculate(null, tariff, context, branch);
                if (!context.StopBranch)
                {
                    price.Allow = branch.Allow;
                    price.Amount = branch.Amount;
                    price.Overdraft = branch.Overdraft;
                    price.Details.Clear();
                    price.Details.AddRange(branch.Details);
                }
                if (context.StopExtensions)
                    break;
            }
            context.StopBranch = false;
        }

        /// <summary>Копия расширения с копиями дочерних</summary>
        public virtual object Clone()
        {
            var clone = (TariffExtensionBase)TypeAccessor.CreateInstanceEx(TypeFactory.GetOriginalType(GetType()));
            foreach (var p in TypeFactory.GetImplementedProperties(GetType()).Where(p => p.Name != "Id" && p.CanWrite))
                p.SetValue(clone, p.GetValue(this, null), null);
            clone.Tariff = Tariff;
            foreach (var e in Extensions)
                clone.Add((TariffExtensionBase)e.Clone());
            return clone;
        }

        /// <summary>Текстовое описание дерева</summary>
        public void AppendDescrition(StringBuilder sb, string indent)
        {
            sb.Append(indent).AppendLine(Description);
            foreach (var e in Extensions)
                e.AppendDescrition(sb, indent + "  ");
        }

        protected new static T CreateInstance<T>() where T : TariffExtensionBase
        {
            return TypeAccessor<T>.CreateInstance();
        }

        public IEnumerator<TariffExtensionBase> GetEnumerator()
        {
            return Extensions.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Format(Properties.Resources.TariffExtensionBase_ToString_Format, Type, Description);
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.TariffExtensionBase_GetAuditEntityName;
        }
    }

    /// <summary>
    /// Корень дерева расширений тарифа
    /// </summary>
    public abstract class TariffExtension : TariffExtensionBase
    {
    }

    /// <summary>
    /// Шаблон тарифа: от чего зависит цена
    /// </summary>
    public class TariffTemplate
    {
        public TarriffDependence Dependence { get; set; }
    }
}
