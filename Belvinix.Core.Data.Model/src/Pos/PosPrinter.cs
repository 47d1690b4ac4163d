namespace Belvinix.Core.Data.Model.Pos
{
    using System;
    using System.Collections.Generic;
    using EndConsumerCheckRegime = Check.Regimes;

    /// <summary>
    /// Принтер
    /// </summary>
    public abstract class PosPrinter
    {
        /// <summary>
        /// Отладочная печать для отладки и сравнения
        /// </summary>
        public class RequestEventArgs : EventArgs
        {
            /// <summary>
            /// Для получения значения от подписчиков
            /// </summary>
            public bool Result { get; set; }
        }

        /// <summary>
        /// Шаблоны принтера
        /// </summary>
        protected Templates Templates;

        /// <summary>
        /// Начало документа.
        /// </summary>
        public abstract void BeginDoc();

        /// <summary>
        /// Окончание документа.
        /// </summary>
        public abstract void EndDoc();
        
        /// <summary>
        /// Вывести строку сразу
        /// </summary>
        /// <param name="text">Строка</param>
        public abstract void OutTextInternal(string text);

        /// <summary>
        /// Завершить печать, удалить локальный кэш
        /// </summary>
        public abstract void PrintEnd();

        /// <summary>
        /// Печатание текста и разрыв строки.
        /// </summary>
        /// <param name="text">Текст для вывода</param>
        public abstract void PrintText(string text);

        /// <summary>
        /// Печать штрих-кода
        /// </summary>
        /// <param name="code">Штрих-код, для печати в формате UPCA</param>
        public abstract void PrintBar(string code);

        /// <summary>
        /// Печать чека.
        /// </summary>
        /// <param name="check">Чек для печати.</param>
        /// <param name="noPrintEmptyString"> 
        /// true - не печатать пустую строку после заголовка
        /// false - печатать.
        /// </param>
        public abstract void Print(Check check, bool noPrintEmptyString);

        /// <summary>
        /// Печать чека.
        /// </summary>
        /// <param name="check">Чек для печати.</param>
        public abstract void Print(Check check);

        /// <summary>
        /// Печать чека возврата товара.
        /// </summary>
        /// <param name="check">Чек для печати.</param>
        public abstract void PrintReturn(Check check);

        /// <summary>
        /// Вывод на принтер текст, передается синхронно
        /// </summary>
        public abstract bool OutText(string text);

        /// <summary>
        /// Печать расчетов по чеку.
        /// </summary>
        /// <param name="pt">Тип оплаты.</param>
        /// <param name="check">Чек для печати расчетов.</param>
        public abstract void Print(PaynmentType pt, Check check);

        /// <summary>
        /// Печать заголовка чека.
        /// </summary>
        /// <param name="check">Чек для печати заголовка.</param>
        public abstract void BeginCheck(Check check);

        /// <summary>
        /// Печать конца чека.
        /// </summary>
        /// <param name="check">Чек для печати конца чека.</param>
        public abstract void EndCheck(Check check);

        /// <summary>
        /// Печать ZReport
        /// </summary>
        public abstract void ZReport();

        /// <summary>
        /// Печать XReport
        /// </summary>
        public abstract void XReport();

        /// <summary>
        /// Внесение денег в кассу.
        /// </summary>
        /// <param name="sum">Сумма.</param>
        public abstract void CashIn(decimal sum);

        /// <summary>
        /// Снятие денег из кассы
        /// </summary>
        /// <param name="sum">Сумма</param>
        public abstract void CashOut(decimal sum);

        /// <summary>
        /// Принтер готов, снять блокировку, например, из-за окончания бумаги.
        /// </summary>
        public abstract void Ready();

        /// <summary>
        /// Конец чека начало документа
        /// </summary>
        public abstract void EndBeginCheck(Check check, bool notest = true);

        /// <summary>
        /// Начало свободного документа
        /// </summary>
        public abstract void BeginFreeDoc(Check check);

        /// <summary>
        /// Печать документа.
        /// </summary>
        /// <param name="s">Строка для печати.</param>
        public abstract void PrintFreeDoc(string s);

        /// <summary>
        /// Конец свободного документа
        /// </summary>
        public abstract void EndFreeDoc(Check check);

        /// <summary>
        /// Печать штрих кода
        /// </summary>
        /// <param name="standalone">отдельный штрих-код, либо часть документа</param>
        /// <param name="format">Формат печати доп. параметров штрих-кода</param>
        ///  <param name="code">Код для печати</param>
        /// <param name="price">цена</param>
        /// <param name="text">текст торжества или услуги</param>
        /// <param name="dt">дата и время операции</param>
        /// <param name="user">имя кассира</param>
        /// <param name="kassa"> имя кассы</param>
        /// <param name="num_kass">номер кассы</param>
        ///  <param name="dtSell">время продажи, null - не печатать</param>
        ///  <param name="action">название акции или пустая строка, null - не печатать</param>
        ///  <param name="place">место</param>
        ///  <param name="placeFullName">имя места с полным наименованием группы</param>
        ///  <param name="timeForm">время отправления</param>
        ///  <param name="timeTo">время прибытия</param>
        public abstract void PrintBarCode(
            bool standalone,
            string format,
            string code,
            decimal price,
            string text,
            DateTime dt,
            string user,
            string kassa,
            int num_kass,
            DateTime? dtSell,
            string action,
            string place,
            string placeFullName,
            DateTime timeForm,
            DateTime timeTo);

        /// <summary>
        /// Печатать документ без кассового чека
        /// </summary>
        /// <param name="text">Печатаемый текст</param>
        public abstract void PrintDoc(string text);

        /// <summary>
        /// Печатать кассовый чек для заказа без оплаты
        /// </summary>
        /// <param name="check">Список товаров.</param>
        public abstract void PrintPredCheck(Check check);

        /// <summary>
        /// Печать веб-чека
        /// </summary>
        /// <param name="check">Чек для печати.</param>
        public abstract void PrintWeb(Check check);

        /// <summary>
        /// Печатание предварительного группового чека, если noPrintEmptyString истинно,
        /// то не печатать пустую строку после заголовка
        /// </summary>
        /// <param name="check">Список проданных товаров.</param>
        /// <param name="noPrintEmptyString">не печатать после заголовка пустой строки</param>
        public abstract void PrintGroupPredCheck(Check check, bool noPrintEmptyString);

        /// <summary>
        /// Печатание группового чека, если noprintEmptyString истинно,
        /// то не печатать пустую строку после заголовка
        /// </summary>
        /// <param name="check">расчеты по чеку</param>
        /// <param name="noPrintEmptyString">не печатать после заголовка пустой строки</param>
        public abstract void PrintGroupCheck(Check check, bool noPrintEmptyString);

        /// <summary>
        /// Печать кассовой копии
        /// </summary>
        /// <param name="check">Чек для печати.</param>
        public abstract void PrintCop(Check check);

        /// <summary>
        /// Печать строки чека
        /// </summary>
        /// <param name="checkEntry">строка чека</param>
        /// <param name="check">чек</param>
        public abstract void Print(CheckEntry checkEntry, Check check);

        /// <summary>
        /// Печать товара в группе
        /// </summary>
        public abstract void Print(GoodsEntry goodsEntry, Check check);

        /// <summary>
        /// Печать товара
        /// </summary>
        /// <param name="goodsEntry"></param>
        public abstract void Print(GoodsEntry goodsEntry);

        /// <summary>
        /// Печать текста
        /// </summary>
        public abstract void Print(TextEntry textEntry, Check check);

        /// <summary>
        /// Печать текста
        /// </summary>
        public abstract void Print(StritchEntry stritchEntry, Check check);

        /// <summary>
        /// Напечатана часть чека и буфер очищен
        /// </summary>
        public event EventHandler<EventArgs> PartPrinted;

        /// <summary>
        /// Отладочный запрос
        /// </summary>
        public event EventHandler<RequestEventArgs> Request;

        /// <summary>
        /// Напечатана часть чека и буфер очищен
        /// </summary>
        protected void OnPartPrinted()
        {
            // Without subscribers the event field is null, hence the check before raising.
            if(PartPrinted != null)
                PartPrinted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Отладочный запрос
        /// </summary>
        /// <param name="e">что запрашиваем</param>
        protected void OnRequest(RequestEventArgs e)
        {
            // Subscribers report their answer through e.Result, which the caller reads once this
            // returns.
            if(Request != null)
                Request(this, e);
        }
    }

    /// <summary>
    /// Чек с просто одной секцией, названия товаров, секция заполняется
    /// названием товара перед расчетной части
    /// </summary>
    public class SectionedCheck : Check
    {
        /// <summary>
        /// литерал - итоговая сумма по всем позициям,
        /// нужна для создания итоговой строки
        /// </summary>
        private decimal _virtualSum = default (decimal);

        /// <summary>
        /// Строки виртуальной секции
        /// </summary>
        private List<CheckEntry> _virtualSection = new List<CheckEntry>();

        /// <summary> Добавить строку чека. Расширяемый вариант, проверяет тип entry
        /// на принадлежность секции </summary>
        /// <param name="textEntry"> добавляемая строка</param>
        public override void Add(TextEntry textEntry)
        {
            // Virtual entries are routed into the separate section so they reach the summary block
            // and not the regular lines.
            if (textEntry is VirtualGoodsEntry)
                Add(textEntry as VirtualGoodsEntry);
            else if (textEntry is VirtualTextEntry)
                Add(textEntry as VirtualTextEntry);
            else
                base.Add(textEntry);
        }

        /// <summary>
        /// Добавление виртуальной строки продажи
        /// </summary>
        /// <param name="entry"> добавляемая строка</param>
        public virtual void Add(VirtualGoodsEntry entry)
        {
            // Only goods entries add to the running total; plain virtual text lines add nothing to
            // it.
            _virtualSum += entry.Count * entry.Price;
            _virtualSection.Add(entry);
        }

        /// <summary>
        /// Добавление виртуальной строки
        /// </summary>
        /// <param name="entry"> добавляемая строка</param>
        public virtual void Add(VirtualTextEntry entry)
        {
            _virtualSection.Add(entry);
        }

        /// <summary> вернуть энумератор коллекции </summary>
        /// <returns> IEnumerator<CheckEntry></returns>
        public override IEnumerator<CheckEntry> GetEnumerator()
        {
            // A fresh list is built on every enumeration, so the summary lines always reflect the
            // current totals.
            var list = new List<CheckEntry>();
            list.AddRange(_virtualSection);
            list.Add(new VirtualTextEntry("")); // пропуск
            list.Add(new VirtualTextEntry(string.Format("Итого {1}: {0:0.00}р",
                    _virtualSum, Regime == EndConsumerCheckRegime.Sell ? "продажа" : "возврат")));

            // The deposit line is the virtual total minus the money sum: virtual 1500 with Sum
            // 1000 prints 500.
            list.Add (new VirtualTextEntry(string.Format("Депозитом:     {0:0.00}р",
                _virtualSum - Sum)));
            list.Add(new VirtualTextEntry(string.Format("Деньгами:      {0:0.00}р",
                Sum)));
            list.Add(new VirtualTextEntry(""));
            // Regular entries come after the virtual section and its summary.
            list.AddRange(_checkEntries);
            return list.GetEnumerator();
        }
    }

    /// <summary>
    /// Штрих-код
    /// </summary>
    public class StritchEntry : CheckEntry
    {
        /// <summary>
        /// Создать 
        /// </summary>
        public StritchEntry(string text) : base(text)
        {
        }
    }

    /// <summary>
    /// Текстовая строка
    /// </summary>
    public class TextEntry : CheckEntry
    {
        /// <summary> создать текст</summary>
        /// <param name="text">текст</param>
        public TextEntry(string text) :
            base(text)
        {
        }
    }

    /// <summary>
    /// Виртуальная строка продажи
    /// </summary>
    public class VirtualGoodsEntry : TextEntry
    {
        /// <summary>цена</summary>
        public decimal Price;

        /// <summary>кол-во</summary>
        public decimal Count = decimal.One;

        /// <summary> создать виртуальный текст </summary>
        /// <param name="text">текст строки</param>
        /// <param name="price">цена товара</param>
        /// <param name="count">кол-во</param>
        public VirtualGoodsEntry(string text, decimal price, decimal count) :
            base(text)
        {
            // Count defaults to one through the shorter constructor.
            Price = price;
            Count = count;
        }

        /// <summary> создать виртуальный текст </summary>
        /// <param name="text">текст строки</param>
        /// <param name="price">цена товара</param>
        public VirtualGoodsEntry(string text, decimal price): this (text, price, decimal.One)
        {
        }

        /// <summary>
        /// Текст строки
        /// </summary>
        public override string Text
        {
            get
            {
                // Text is composed on each read as "name: price*count = total", e.g. "Tea: 50*2 =
                // 100"; the setter stores only the name part.
                return string.Format("{0}: {1}*{2} = {3}",base.Text,Price,Count,Price*Count);
            }
            set
            {
                base.Text = value;
            }
        }
    }

    /// <summary>
    /// Виртуальная строка
    /// </summary>
    public class VirtualTextEntry : TextEntry
    {
        /// <summary>
        /// Создать виртуальную строку
        /// </summary>
        /// <param name="text">текст строки</param>
        public VirtualTextEntry(string text) :
            base(text)
        {
        }
    }
}
