namespace Belvinix.Core.Data.Model.Pos
{
    using System;
    using System.Xml.Serialization;

    using ALVITIA.Common;

    using Belvinix.Common;
    using Belvinix.Common.Misc;

    /// <summary>
    /// Состояние вида оплаты
    /// </summary>
    public class PayState
    {
        /// <summary>
        /// Код Id типа платежа
        /// </summary>
        public int CheckPayTypeId;

        /// <summary>
        /// Название стратегии работы с платежом
        /// </summary>
        public string ProcessingName;

        /// <summary>
        /// Увеличение суммы
        /// </summary>
        public decimal AmountPlus;

        /// <summary>
        /// Уменьшение суммы
        /// </summary>
        public decimal AmountMinus;
    }

    /// <summary>
    /// Данные транзакции
    /// </summary>
    public class StateTransaction
    {
        /// <summary>
        /// Id транзакции
        /// </summary>
        public string TransactionId;

        /// <summary>
        /// Дата/время транзакции
        /// </summary>
        public DateTime DateTime;

        /// <summary>
        /// Статус транзакции
        /// </summary>
        public byte Status;

        /// <summary>
        /// Указанная сумма
        /// </summary>
        public decimal Amount;

        /// <summary>
        /// Идентификатор клиента
        /// </summary>
        public string ClientID;

        /// <summary>
        /// Номер терминала
        /// </summary>
        public string Terminal;

        /// <summary>
        /// Код места, в котором было совершено списание с карты
        /// </summary>
        public string Location;

        /// <summary>
        /// Номер счета, с которого платеж осуществлялся
        /// </summary>
        public string PartnerID;

        /// <summary>
        /// Код авторизации
        /// </summary>
        public string AuthCode;

        /// <summary>
        /// Кол-во денежных единиц полученных от терминала
        /// </summary>
        public string AmountOut;

        /// <summary>
        /// Метод для сериализации StateTransaction в строку
        /// </summary>
        /// <param name="tr">StateTransaction для сериализации</param>
        /// <returns>Сериализованная строка StateTransaction</returns>
        public static string StateTransactionToString(StateTransaction tr)
        {
            // The serializer is chosen from the runtime type of the argument, so a null argument
            // throws here, outside the try block.
            var serializer = XmlSerializerHelper.GetSerializer(tr.GetType());
            using (var ms = new System.IO.MemoryStream())
            {
                try
                {
                    serializer.Serialize(ms, tr);
                    // The stream is decoded as UTF-8, matching the encoding the deserializer uses
                    // below.
                    return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
                catch (Exception)
                {
                    // Any serialization error yields an empty string, which
                    // StringToStateTransaction turns back into null.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Метод для десериализации строки в StateTransaction
        /// </summary>
        /// <param name="str">Сериализованная строка StateTransaction</param>
        /// <returns>Десериализованный объект StateTransaction</returns>
        public static StateTransaction StringToStateTransaction(string str)
        {
            // Null or empty input gives null instead of throwing, as does any parse error.
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    var serializer = XmlSerializerHelper.GetSerializer(typeof(StateTransaction));
                    using (var ms = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(str)))
                    {
                        // A stream built from a buffer already starts at zero; resetting the
                        // position keeps the read correct if the construction is changed.
                        ms.Position = 0;
                        return (StateTransaction)serializer.Deserialize(ms);
                    }
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Флаги специфических возможностей оплаты на кассе
    /// </summary>
    public abstract class ChekPayTypeBank
    {
        /// <summary>
        /// Отменить печать документа
        /// </summary>
        public bool CancelPrintDoc;

        /// <summary>
        /// Не указывать информацию о товаре при покупке
        /// </summary>
        public bool SellWitoutInfo;

        /// <summary>
        /// Указывает об использовании сложных видов оплаты
        /// </summary>
        public virtual bool IsBankProcessing
        {
            get
            {
                // Defaults to true; subclasses for plain payment types override it.
                return true;
            }
        }

        /// <summary>
        /// Информация о виде оплаты
        /// </summary>
        public CheckPayType CheckPayType;

        /// <summary>
        /// Возможен ли возврат
        /// </summary>
        public bool EnableReturn;

        /// <summary>
        /// Свойство проверки сверки
        /// </summary>
        public abstract bool AllowSverka { get; }

        /// <summary>
        /// Возможность печати журнала
        /// </summary>
        public abstract bool AllowPrintJournal { get; }

        /// <summary>
        /// Возможность меню кассира
        /// </summary>
        public abstract bool AllowMenuKassir { get; }

        /// <summary>
        /// Указывает о наличии связи с банковской системой
        /// </summary>
        public abstract bool HasConnection { get; }

        /// <summary>
        /// Метод инициализации работы с системой оплаты
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Метод сверки
        /// </summary>
        /// <returns>Сообщение о сверке или ошибка сверки</returns>
        public abstract string Sverka();

        /// <summary>
        /// Метод деинициализации системы
        /// </summary>
        public abstract void DeInit();

        /// <summary>
        /// Метод для получения информации об банковской карточке
        /// </summary>
        /// <returns>Информация о банковской карточке</returns>
        public abstract CardInfo GetInfo();

        /// <summary>
        /// Расширенная информация об банковской карточке
        /// </summary>
        /// <param name="code">Код карты</param>
        /// <returns>Информация об карточке</returns>
        public abstract CardInfo Info(string code);

        /// <summary>
        /// Метод расходной операции через терминал
        /// </summary>
        /// <param name="state">Состояние банковской операции безналичного платежа</param>
        public abstract void SellToBank(StateCheckPayType state);

        /// <summary>
        /// Метод приходной операции через терминал
        /// </summary>
        /// <param name="state">Состояние банковской операции безналичного платежа</param>
        public abstract void ReturnToBank(StateCheckPayType state);

        /// <summary>
        /// Информация о транзакции
        /// </summary>
        /// <param name="state">Состояние банковской операции безналичного платежа</param>
        public abstract void TransactionInfo(StateCheckPayType state);

        /// <summary>
        /// Отмена транзакции
        /// </summary>
        /// <param name="state">Состояние банковской операции безналичного платежа</param>
        public abstract void CancelTransaction(StateCheckPayType state);

        /// <summary>
        /// Закрытие транзакции
        /// </summary>
        /// <param name="state">Состояние банковской операции безналичного платежа</param>
        public abstract void TansactionFinish(StateCheckPayType state);

        /// <summary>
        /// Метод вызова меню кассира
        /// </summary>
        public abstract void MenuKassir();

        /// <summary>
        /// Метод печати журнала
        /// </summary>
        /// <returns>Данные с входными параметрами</returns>
        public abstract string PrintJournal();
    }

    /// <summary>
    /// Данные для возврата с терминала
    /// </summary>
    public class StateCheckPayReturn
    {
        /// <summary>
        /// Флаг невозможности возврата с карты
        /// </summary>
        public bool NoReturn
        {
            get
            {
                return this.CheckPayType.NoReturn;
            }
        }

        /// <summary>
        /// Максимальная сумма
        /// </summary>
        public decimal MaxReturn
        {
            get
            {
                // When returns are forbidden by the pay type, the maximum is zero; otherwise the
                // full nominal sum. Throws if CheckPayType is null.
                return this.NoReturn ? 0 : this.AmountNominal;
            }
        }

        /// <summary>
        /// Информация по оплата
        /// </summary>
        public CheckPayType CheckPayType;

        /// <summary>
        /// Сумма для возврата
        /// </summary>
        public decimal AmountReturn;

        /// <summary>
        /// Номинальная сумма
        /// </summary>
        public decimal AmountNominal;
    }

    /// <summary>
    /// Информация об услуге безналичного платежа
    /// </summary>
    public class StateCheckPayType
    {
        /// <summary>
        /// Ссылка на интерфейс обработки идов оплат
        /// </summary>
        public ChekPayTypeBank ChekPaytypeBank;

        /// <summary>
        /// Сдача при наличном выдавании
        /// </summary>
        public decimal Rest;

        /// <summary>
        /// Строковый эквивалент сдачи
        /// </summary>
        public string RestString;

        /// <summary>
        /// Сумма взятая с привязанного счета клиента
        /// </summary>
        public decimal FromAccount;

        /// <summary>
        /// Результат безналичной операции
        /// </summary>
        public SostBankTransaction Sost;

        /// <summary>
        /// Транзакция
        /// </summary>
        public object Transaction;
        
        /// <summary>
        /// Данные транзакции
        /// </summary>
        public StateTransaction StateTransaction;
        
        /// <summary>
        /// Строковый эквивалент транзакции
        /// </summary>
        public string TransactionString;

        /// <summary>
        /// Код карты
        /// </summary>
        public string CodeCard;
        
        /// <summary>
        /// Сообщение банка
        /// </summary>
        public string BankMessage;
    }

    /// <summary>
    /// Информация об банковской кате
    /// </summary>
    public class CardInfo
    {
        /// <summary>
        /// Имя банка
        /// </summary>
        public string TextBank;

        /// <summary>
        /// Номер карты
        /// </summary>
        public string Codecard;

        /// <summary>
        /// Номинальная сумма
        /// </summary>
        public decimal Amount;

        /// <summary>
        /// Доступная сумма
        /// </summary>
        public decimal AccessAmount;

        /// <summary>
        /// Код состояния
        /// </summary>
        public string StateString;

        /// <summary>
        /// Сообщение оператору
        /// </summary>
        public string OperatorMessage;

        /// <summary>
        /// Сообщение в чек
        /// </summary>
        public string ChequeMessage;
    }
}
