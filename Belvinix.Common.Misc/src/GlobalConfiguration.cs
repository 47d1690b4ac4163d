/*
 * Abstract application settings: each abstract property is one setting, and the Parameter
 * attributes carry their initial values. XmlIncludeAbstract registers the nested setting types so
 * the XML serializer can handle them. Global hands out the shared instance held by
 * Configuration<GlobalConfiguration, EmptyConfig>. The constructor seeds ServiceProcedure,
 * Validate fills default pass messages, and GetDashConfigItem looks up dashboard entries by module
 * and host.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common.Misc.ControlCommunication;
using Belvinix.Common.Misc.Video;
using System;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Настройки для ПО Бастион
    ///  * Взаимодействие с Data.GlobalConfig
    ///  * Serialize, Deserialize
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlIncludeAbstract(typeof(DashConfigItem))]
    [XmlIncludeAbstract(typeof(Camera))]
    [XmlIncludeAbstract(typeof(VideoServer))]
    [XmlIncludeAbstract(typeof(NotificationConfiguration))]
    [XmlIncludeAbstract(typeof(PassMessages))]
    public abstract class GlobalConfiguration : ConfigurationInstance, IValidateConfigData
    {
        /// <summary>
        /// XmlIgnore keeps this list out of XML, so its contents come from the constructor or from
        /// code that sets it, never from serialized data.
        /// </summary>
        [XmlIgnore]
        public abstract List<uint> ServiceProcedure { get; set; }

        /// <summary>
        /// This setting has no Parameter attribute, so no initial value comes from an attribute.
        /// Unlike ServiceProcedure, it is still serialized.
        /// </summary>
        public abstract bool SkiLeaseCloseOrderByClientCard { get; set; }

        /// <summary>
        /// From here on, each Parameter attribute gives the value a new configuration starts with,
        /// for example false here and 0 for SkiLeaseGiveoutLimit. Properties without one, such as
        /// PassDelay, RegistrationDelay, AllowedCardLength and the three access codes, get no value
        /// from an attribute.
        /// </summary>
        [Parameter(false)]
        public abstract bool SkiLeaseIsPledgeRequied { get; set; }

        [Parameter(0)]
        public abstract int SkiLeaseGiveoutLimit { get; set; }

        /// <summary>
        /// Символы, которые преждевременно закрывают ввод штрихкода
        /// </summary>
        [Parameter("/?;:жЖ.,")]
        public abstract string CardTruncateSymbols { get; set; }

        /// <summary>
        /// Максимальная сумма для пополнения аккаунта карты
        /// </summary>
        [Parameter(10000)]
        public abstract decimal MaxSummToAccount { get; set; }

        /// <summary>
        /// Дефолтный овердрафт при продаже карты (без прайса)
        /// </summary>
        [Parameter(int.MaxValue)]
        public abstract decimal OverdraftForWithoutPrice { get; set; }

        /// <summary>
        /// Флаг показывает необходимость ручного начисления бонусных часов для карт
        /// </summary>
        [Parameter(false)]
        public abstract bool BonusHandControl { get; set; }

        /// <summary>
        /// Флаг показывает необходимость добровольного страхования Ски-Пасса
        /// </summary>
        [Parameter(false)]
        public abstract bool SellInsurance { get; set; }

        /// <summary>
        /// PayFromAnotherCard has no description of its own; like the flags around it, it starts as
        /// false.
        /// </summary>
        [Parameter(false)]
        public abstract bool PayFromAnotherCard { get; set; }

        /// <summary>
        /// Задержка между продажей карты и первым проходом
        /// Перенесен из таблицы Pricepack т.к. теперь настройка относится к прайсу
        /// </summary>
        public abstract ulong PassDelay { get; set; }

        /// <summary>
        /// Задержка между продажей карты и первым проходом
        /// Перенесен из таблицы Pricepack т.к. теперь настройка относится к прайсу
        /// </summary>
        public abstract ulong RegistrationDelay { get; set; }

        /// <summary>
        /// Длинна штрих кода
        /// </summary>
        [Parameter(8)]
        public abstract int BarcodeLength { get; set; }
        /// <summary>
        /// Операция при чтении штрих кода
        /// </summary>
        [Parameter(CardSellAction.RegisterPass)]
        public abstract CardSellAction BarcodeAction { get; set; }

        /// <summary>
        /// Операция при чтении бесконтактной карты
        /// </summary>
        [Parameter(CardSellAction.SellCard)]
        public abstract CardSellAction ProximityAction { get; set; }
 
        /// <summary>
        /// Задержка чтение кода со считывателя: период в течение которого сравнивается время прихода штрих кода
        /// </summary>
        [Parameter(3000)]
        public abstract int RegisterDelay { get; set; }
        /// <summary>
        /// Список допустимых штрихкодов
        /// </summary>
        public abstract string AllowedCardLength { get; set; }
        /// <summary>
        /// Параметры расчета возможности проходов для ключа ещё не использовавшегося ранее, в зависимости от типа и срока действия проходов
        /// </summary>
        [Parameter(TimingScheduleTime.FromStart)]
        public abstract TimingScheduleTime TimingScheduleTime { get; set; }
        /// <summary>
        /// Формат имени карты.<br/>
        /// Использует параметры <see cref="string.Format(string,object[])"/>: {0} для идентификатора, {1} для штрих-кода
        /// </summary>
        [Parameter("{0}")]
        public abstract string CardNameFormat { get; set; }

        /// <summary>
        /// Отобразить по ошибке 
        /// </summary>
        public abstract int DenyAccessCode { get; set; }
        /// <summary>
        /// Отобразить по ошибке: "аккаунт заблокирован"
        /// </summary>
        public abstract int AccountBlockedAccessCode { get; set; }
        /// <summary>
        /// Отобразить по ошибке: "лимит исчерпан"
        /// </summary>
        public abstract int LastPassAccessCode { get; set; }

        /// <summary>
        /// Конфигурация панелей
        /// </summary>
        public abstract EditableList<DashConfigItem> DashboardConfig { get; set; }

        /// <summary>
        /// Локальный путь к папке с фотографиями
        /// </summary>
        [Parameter("")]
        public abstract string PhotoPath { get; set; }

        /// <summary>
        /// Соотношение высоты к ширине клипа фотографии
        /// </summary>
        [Parameter(0.75)]
        public abstract double PhotoClipAspect { get; set; }

        /// <summary>
        /// Запретить использовать ски-пасс без бронировки
        /// </summary>
        [Parameter(false)]
        public abstract bool DenyStuffWithoutBooking { get; set; }

        /// <summary>
        /// Режим безопасности для соединения с WCF
        /// </summary>
        [Parameter(SecurityMode.Message)]
        public abstract SecurityMode WCFSecurityMode { get; set; }

        /// <summary>
        /// Кофигурация видео
        /// </summary>
        public abstract EditableList<VideoServer> VideoConfig { get; set; }

        /// <summary>
        /// Сколько доп. часов разрешить учитывать для входа и выхода
        /// </summary>
        [Parameter(0)]
        public abstract int AllowedBeforeOrAfter { get; set; }

        /// <summary>
        /// Период в минутах, в течении которого разрешены проходы до и после начала и конца зоны действия ски-пасса 
        /// Например, зона действия абонемента начинается в 09:00, если задать предикат 120 минут, посетитель сможет 
        /// пройти в 07:00
        /// </summary>
        [Parameter(120)]
        public abstract int ZonePredicateMinutes { get; set; }

        /// <summary>
        /// Время в минутах, после которого будут разрешены оффлайн проходы
        /// </summary>
        [Parameter(10)]
        public abstract int OfflineDelta { get; set; }

        /// <summary>
        /// Разрешить оффлайн проходы с овердрафтом
        /// </summary>
        [Parameter(false)]
        public abstract bool OfflineAllowOwerdraft { get; set; }

        /// <summary>
        /// Разрешить оффлайн проходы
        /// </summary>
        [Parameter(true)]
        public abstract bool AllowOffline { get; set; }

        /// <summary>
        /// Настройки отправки почтовых оповещений
        /// </summary>
        public abstract NotificationConfiguration Notification { get; set; }

        /// <summary>
        /// PassMessages has no Parameter value. Validate calls FillDefaultMessages on it, so it
        /// must be non-null by the time validation runs, or that call throws
        /// NullReferenceException.
        /// </summary>
        public abstract PassMessages PassMessages { get; set; }

        /// <summary>
        /// Starts false. The settings after it, for day counts, reports and ports, each carry their
        /// own initial value, such as 9002 for the place selection notification port.
        /// </summary>
        [Parameter(false)]
        public abstract bool NotifyIfCardNotReaded { get; set; }

        /// <summary>
        /// Количество дней для ски-пассов "Абонемент" исчисляемых по времени: раньше этого срока остаток будет отображаться в днях
        /// </summary>
        [Parameter(10)]
        public abstract int IsLongDays { get; set; }

        /// <summary>
        /// Количество дней для ски-пассов "Абонемент" исчисляемых по времени: позже данного срока остаток будет отображаться во времени
        /// </summary>
        [Parameter(7)]
        public abstract int IsEndingDays { get; set; }

        /// <summary>
        /// Количество дней отображения списаний и пополнений карт по-умолчанию
        /// </summary>
        [Parameter(7)]
        public abstract int DefaultShowTransactionsPeriod { get; set; }

        /// <summary>
        /// Использовать отчёты v2
        /// </summary>
        [Parameter(true)]
        public abstract bool UseV2Reports { get; set; }

        /// <summary>
        /// Сортировать показ дней в окне просмотр проходов по дате последнего использования
        /// </summary>
        [Parameter(true)]
        public abstract bool SortPiSeekByLastUse { get; set; }

        /// <summary>
        /// Обнулять в отчете "Расход карт" расход для клиентов у которых ничего не подходят под фильтр.
        /// </summary>
        [Parameter(true)]
        public abstract bool HideZeroesForClientTotals { get; set; }

        /// <summary>
        /// Порт для приёма входящих сообщений сервиса выбора места в таймзонах
        /// </summary>
        [Parameter(9002U)]
        public abstract uint NotificationPortForPlaceSelectionService { get; set; }

        /// <summary>
        /// Protected because the class is abstract; instances come from a concrete subclass.
        /// </summary>
        protected GlobalConfiguration()
        {
            // Every new instance starts with these three procedure ids, cast from the Procedure
            // enum to uint to fit the list's element type.
            this.ServiceProcedure = new List<uint>(new uint[] {
                (uint)Procedure.MachineName,
                (uint)Procedure.ComPort,
                (uint)Procedure.Startup,
            });
        }

        /// <summary>
        /// Explicit interface implementation, so Validate is reachable only through an
        /// IValidateConfigData reference, not as a public member.
        /// </summary>
        void IValidateConfigData.Validate()
        {
            // Hands the work to PassMessages so that any missing message texts receive their
            // defaults.
            this.PassMessages.FillDefaultMessages();
        }

        /// <summary>
        /// Глобальная конфигурация приложения (из таблицы GlobalConfig)
        /// </summary>
        public static GlobalConfiguration Global
        {
            // Each call reads Configuration<GlobalConfiguration, EmptyConfig>.Global; this
            // property keeps no reference of its own.
            get { return Configuration<GlobalConfiguration, EmptyConfig>.Global; }
        }

        /// <summary>
        /// Последний созданный номер карты
        /// </summary>
        public int LastCardNumber { get; set; }

        /// <summary>
        /// Получить дефолтный ключ панели для хоста
        /// </summary>
        public DashConfigItem GetDashConfigItem(ControlCommunication.SkiModule module)
        {
            // Uses the local machine's NetBIOS name, so the lookup finds the entry configured for
            // the host this code runs on.
            return GetDashConfigItem(module, Environment.MachineName);
        }

        /// <summary>
        /// Получить дефолтный ключ панели для хоста
        /// </summary>
        public DashConfigItem GetDashConfigItem(ControlCommunication.SkiModule module, string netName)
        {
            // Hosts are compared after ToLower on both sides, so "POS1" matches "pos1". The first
            // entry with the same module wins, and null is returned when none matches. A null
            // DashboardConfig makes FirstOrDefault throw ArgumentNullException, and a null netName
            // or Host throws NullReferenceException once an entry with the matching module is
            // reached.
            return DashboardConfig.FirstOrDefault(e => e.Module == module && e.Host.ToLower() == netName.ToLower());
        }
    }
}
