namespace Belvinix.Core.Data.Model.Pos
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using BLToolkit.Reflection;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.ServicePoints;

    /// <summary>
    /// Чек
    /// </summary>
    public class Check : IEnumerable<CheckEntry>
    {
        /// <summary>
        /// Номер дубликата
        /// </summary>
        public int NDubl;

        /// <summary>
        /// Сумма по чеку
        /// </summary>
        private decimal _sum;

        /// <summary>
        /// Задолженность по счету клиента
        /// </summary>
        public decimal Dano;

        /// <summary>
        /// Bonus2 который нужно добавить на счет клиента
        /// </summary>
        public decimal BonusToAdd;
       
        /// <summary>
        /// Карта плательщика
        /// </summary>
        public Card PayerCard;

        #region Свойства

        /// <summary>
        /// Код карты
        /// </summary>
        public string Codcard
        {
            get
            {
                // Without a payer card the code is an empty string, never null.
                if (PayerCard != null)
                {
                    return PayerCard.Code;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Сумма по чеку
        /// </summary>
        public decimal Sum
        {
            get
            {
                return _sum;
            }

            protected set
            {
                _sum = value;
            }
        }

        #endregion Свойства

        #region публичные методы

        /// <summary>
        /// Список оплат
        /// </summary>
        /// <param name="list">Список оплат</param>
        /// <returns>Список оплат где удалены повторения</returns>
        public List<StateCheckPayType> ListPayToList(List<StateCheckPayType> list)
        {
            if (list == null)
            {
                return null;
            }

            var lis = new List<StateCheckPayType>();
            foreach (var pay in list)
            {
                // Payments are merged by the printer code and fiscal flag together, so the same
                // code with different fiscal flags stays in separate rows.
                var st = lis.Find(
                    delegate(StateCheckPayType a) 
                    { return  a.ChekPaytypeBank.CheckPayType.PrinterCode == pay.ChekPaytypeBank.CheckPayType.PrinterCode
                        && a.ChekPaytypeBank.CheckPayType.IsFiscal == pay.ChekPaytypeBank.CheckPayType.IsFiscal; });
                if (st == null)
                {
                    st = new StateCheckPayType();
                    lis.Add(st);
                    
                    // Each merged row gets its own new handler instance so the source payment
                    // handlers are not shared or modified.
                    st.ChekPaytypeBank = TypeAccessor<ChekPayTypeBank>.CreateInstance();
                }

                // The pay type of the last merged payment wins; only FromAccount is summed, other
                // fields of the sources are dropped.
                st.ChekPaytypeBank.CheckPayType = pay.ChekPaytypeBank.CheckPayType;
                st.FromAccount += pay.FromAccount;
            }

            return lis;
        }
        
        /// <summary>
        /// Удаление пустых строк из чека
        /// </summary>
        public virtual void RemoveEmptyString()
        {
            // Removal restarts the scan after each deletion, because changing a List while
            // enumerating it throws.
            bool is_find = true;
            while (is_find)
            {
                is_find = false;
                // Only goods entries are scanned; text and stritch entries are kept.
                foreach (GoodsEntry e in _checkEntries.OfType<GoodsEntry>())
                {
                    // Zero and negative prices are both removed, and their amounts leave Sum with
                    // them.
                    if (e.Price <= 0)
                    {
                        Sum -= e.Count * e.Price;
                        var ind = _checkEntries.IndexOf(e);
                        _checkEntries.RemoveAt(ind);
                        is_find = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Добавляет запись в чек
        /// </summary>
        /// <param name="checkEntry">Запись</param>
        public virtual void Add(CheckEntry checkEntry)
        {
            Type type = checkEntry.GetType();
            MethodInfo method;

            // The method cache is static and shared by all checks and subclasses, and it is keyed
            // only by entry type, so a subclass overload may be shadowed by one cached from
            // another class. The Dictionary is not thread-safe.
            if (_adds.ContainsKey(type))
            {
                method = _adds[type];
            }
            else
            {
                // Looks up an Add overload taking exactly the runtime type; a subclass of
                // GoodsEntry without its own overload finds nothing and throws below.
                method = new TypeHelper(GetType()).GetMethod(
                    "Add",
                    new[] { type });
                if (method != null)
                {
                    _adds.Add(type, method);
                }
            }

            if (method != null)
            {
                // The overloads found are virtual, so subclass overrides run through this call.
                method.Invoke(this, new object[] { checkEntry });
            }
            else
            {
                throw new Exception(
                    string.Format(
                        "Add({0} entry) should be implemented in Check",
                        checkEntry.GetType()));
            }
        }

        /// <summary>
        /// Добавляет запись в чек
        /// </summary>
        /// <param name="goodsEntry">Запись</param>
        public virtual void Add(GoodsEntry goodsEntry)
        {
            // The total grows by count times price, for example 3 × 150.00 adds 450.00; negative
            // prices reduce it.
            this.Sum += goodsEntry.Count * goodsEntry.Price;
            this._checkEntries.Add(goodsEntry);
        }

        /// <summary>
        /// Добавляет запись в чек
        /// </summary>
        /// <param name="textEntry">Запись</param>
        public virtual void Add(TextEntry textEntry)
        {
            // Text and stritch entries only go into the list and never change Sum.
            this._checkEntries.Add(textEntry);
        }

        /// <summary>
        /// Добавляет запись в чек
        /// </summary>
        /// <param name="stritchEntry">Запись</param>
        public virtual void Add(StritchEntry stritchEntry)
        {
            this._checkEntries.Add(stritchEntry);
        }
        #endregion публичные методы

        #region расширения модели

        /// <summary>
        /// Перечисление операций
        /// </summary>
        public enum Regimes : int
        {
            /// <summary>
            /// обычный чек продажи
            /// </summary>
            Sell = 0,

            /// <summary>
            /// чек возврата
            /// </summary>
            Return = Sell + 1
        }

        /// <summary>
        /// Список записей отбивания (данные о товарах в чеке)
        /// </summary>
        public List<GoodsEntry> PrintCheckEntries = new List<GoodsEntry>();

        /// <summary>
        /// Cписок записей чека (о товарах)
        /// </summary>
        protected List<CheckEntry> _checkEntries = new List<CheckEntry>();

        /// <summary>
        /// Данные об оплатах по чеку
        /// </summary>
        private Paynment _paynment = new Paynment();

        /// <summary>
        /// Данные о суммах на суперсчетах
        /// </summary>
        public List<SuperAccountSumm> ListSA;

        /// <summary>
        /// Данные о валютах
        /// </summary>
        public List<StateCheckPayType> ListDopCurrency;

        /// <summary>
        /// Id организации
        /// </summary>
        public int IdOrganisation;

        /// <summary>
        /// Сотрудник
        /// </summary>
        public AAASecurity.User user;

        /// <summary>
        /// Кассовый аппарат
        /// </summary>
        public CashDesk cashDesk;
        
        /// <summary>
        /// Номер кассы
        /// </summary>
        public int _cashdesknumber;

        /// <summary>
        /// id печатающего устройства
        /// </summary>
        public int PrinterId;

        /// <summary>
        /// id чека
        /// </summary>
        public int CheckId;
        
        /// <summary>
        /// Строка 1
        /// </summary>
        public string text1;

        /// <summary>
        /// Строка 2
        /// </summary>
        public string text2;

        /// <summary>
        /// Строка 3
        /// </summary>
        public string text3;

        /// <summary>
        /// Размер (ширина) бланка
        /// </summary>
        public int PustStrok;

        /// <summary>
        /// Маленький чек или нет
        /// </summary>
        public bool Small;

        /// <summary>
        /// Серия валюты (для распределения по операции)
        /// </summary>
        public string SerialCurrency;

        /// <summary>
        /// Сумма по счету
        /// </summary>
        public decimal SummAccount;

        /// <summary>
        /// Сумма, которая идет на скидку
        /// </summary>
        public decimal SumDiscount;

        /// <summary>
        /// Типа операции
        /// </summary>
        private Regimes _regime;

        /// <summary>
        /// Типа операции
        /// </summary>
        public Regimes Regime
        {
            get
            {
                return _regime;
            }
            set
            {
                _regime = value;
            }
        }

        /// <summary>
        /// Возвращает перечислитель записей чека
        /// </summary>
        /// <returns /> 
        public virtual IEnumerator<CheckEntry> GetEnumerator()
        {
            return _checkEntries.GetEnumerator();
        }

        /// <summary>
        /// Возвращает перечислитель записей чека
        /// </summary>
        /// <returns /> 
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _checkEntries.GetEnumerator();
        }
        
        /// <summary>
        /// Добавление в список сумм
        /// </summary>
        /// <param name="payCode">Код оплаты</param>
        /// <param name="sum">Сумма</param>
        public void AddPay(uint payCode, decimal sum)
        {
            this._paynment.Add(payCode, sum);
        }

        /// <summary>
        /// Денег в документе
        /// </summary>
        /// <returns>Сумма</returns>
        public decimal GetPaySum()
        {
            return this._paynment.GetSum();
        }

        /// <summary>
        /// Денег в документе
        /// </summary>
        /// <param name="payCode">Код оплаты</param>
        /// <returns>Сумма</returns>
        public decimal GetPaySum(uint payCode)
        {
            return this._paynment.GetSum(payCode);
        }

        /// <summary>
        /// Валидация суммы по чеку и сумм оплат
        /// </summary>
        public void ValidatePaynment()
        {
            // Unknown results fall through with no error, as OK does.
            switch (this._paynment.Validate(this.Sum))
            {
                case Paynment.ValidateResult.OK:
                    break;
                case Paynment.ValidateResult.NotEnough:
                    throw new PosPrinterException("Недостаточная сумма для оплаты чека.");
                case Paynment.ValidateResult.NoChange:
                    throw new PosPrinterException("Невозможно сдать сдачу.");
                case Paynment.ValidateResult.Fails:
                    throw new PosPrinterException("Ошибка валидации суммы по чеку и сумм оплат.");
                default:
                    break;
            }
        }
        #endregion расширения модели

        #region внутренняя логика

        /// <summary>
        /// Кэширование MethodInfrmation для Add(CheckEntrys)
        /// </summary>
        private static Dictionary<Type, MethodInfo> _adds = new Dictionary<Type, MethodInfo>(5);
        #endregion внутренняя логика

    }

    /// <summary>
    /// Типы бланков оплат
    /// </summary>
    public class CheckPayType
    {
        /// <summary>
        /// Создать
        /// </summary>
        public CheckPayType()
        {
            // ExtendedData is created up front because the wrapper properties below dereference it
            // without checks.
            this.ExtendedData = new PayTypeExtendedData();
        }

        /// <summary>
        /// Код типа оплаты в БД
        /// </summary>
        [BLToolkit.DataAccess.Identity]
        [BLToolkit.DataAccess.PrimaryKey]
        public int CheckPayTypeId
        {
            get;
            set;
        }

        /// <summary>
        /// Название типа оплаты
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Фискальность оплаты
        /// </summary>
        public bool IsFiscal
        {
            get;
            set;
        }

        /// <summary>
        /// Код в ФР
        /// </summary>
        public int PrinterCode
        {
            get;
            set;
        }

        /// <summary>
        /// Тип обработки платежей
        /// </summary>
        public Belvinix.Common.ProcessingType ProcessingType
        {
            get;
            set;
        }

        /// <summary>
        /// Строковый эквивалент типа оплаты
        /// </summary>
        public string ProcessingName
        {
            get;
            set;
        }

        /// <summary>
        /// Системный тип платежа
        /// </summary>
        public bool IsSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Признак допустимости возможности возврата
        /// </summary>
        public bool NoReturn
        {
            get;
            set;
        }

        /// <summary>
        /// Дополнительные данные для оплаты по карте
        /// </summary>
        [BLToolkit.Mapping.MemberMapper(typeof(Belvinix.Common.Misc.DataAccess.SerializationMapper))]
        public PayTypeExtendedData ExtendedData
        {
            get;
            set;
        }

        /// <summary>
        /// Конвертер бар-кодов
        /// </summary>
        [BLToolkit.Mapping.MapIgnore]
        public ALVITIA.Common.CardStuff.CodeConvert ProcessingCodeConvert
        {
            get 
            {
                return this.ExtendedData.ProcessingCodeConvert; 
            }

            set
            {
                this.ExtendedData.ProcessingCodeConvert = value;
            }
        }

        /// <summary>
        /// Признак безналичного платежа
        /// </summary>
        [BLToolkit.Mapping.MapIgnore]
        public bool IsBeznal
        {
            get { 
                return this.ExtendedData.IsBeznal; 
            }

            set
            {
                this.ExtendedData.IsBeznal = value;
            }
        }

        /// <summary>
        /// Не распознавать карты пополнения
        /// На банковском терминале могут быть только карты пополнения
        /// </summary>
        [BLToolkit.Mapping.MapIgnore]
        public bool DisableAddDeposit
        {
            get { 
                return this.ExtendedData.DisableAddDeposit; 
            }

            set
            {
                this.ExtendedData.DisableAddDeposit = value;
            }
        }
    }

    /// <summary>
    /// Дополнительные данные для оплаты по карте
    /// </summary>
    public class PayTypeExtendedData
    {
        /// <summary>
        /// Конвертер бар-кодов
        /// </summary>
        public ALVITIA.Common.CardStuff.CodeConvert ProcessingCodeConvert
        {
            get;
            set;
        }

        /// <summary>
        /// Признак безналичного платежа
        /// </summary>
        public bool IsBeznal
        {
            get;
            set;
        }

        /// <summary>
        /// Не распознавать карты пополнения
        /// На банковском терминале могут быть только карты пополнения
        /// </summary>
        public bool DisableAddDeposit
        {
            get;
            set;
        }
    }
}
