namespace Belvinix.Common.Captions {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class StockNameCaptions {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal StockNameCaptions() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Common.Captions.StockNameCaptions", typeof(StockNameCaptions).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Абонемент.
        /// </summary>
        public static string Abonement {
            get {
                return ResourceManager.GetString("Abonement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип абонемента.
        /// </summary>
        public static string AbonementType {
            get {
                return ResourceManager.GetString("AbonementType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип абонемента.
        /// </summary>
        public static string AbonementTypeStock {
            get {
                return ResourceManager.GetString("AbonementTypeStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тег.
        /// </summary>
        public static string AccountTag {
            get {
                return ResourceManager.GetString("AccountTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вид договора.
        /// </summary>
        public static string AgreementType {
            get {
                return ResourceManager.GetString("AgreementType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Счет.
        /// </summary>
        public static string AnonimousBookingAccountStock {
            get {
                return ResourceManager.GetString("AnonimousBookingAccountStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый тариф.
        /// </summary>
        public static string BaseTariff {
            get {
                return ResourceManager.GetString("BaseTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бонус.
        /// </summary>
        public static string Bonus {
            get {
                return ResourceManager.GetString("Bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип бонуса.
        /// </summary>
        public static string BonusType {
            get {
                return ResourceManager.GetString("BonusType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бронь.
        /// </summary>
        public static string BookingAccountStock {
            get {
                return ResourceManager.GetString("BookingAccountStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Календарь.
        /// </summary>
        public static string Calendar {
            get {
                return ResourceManager.GetString("Calendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Карта.
        /// </summary>
        public static string Card {
            get {
                return ResourceManager.GetString("Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Носитель карты.
        /// </summary>
        public static string CardMediaType {
            get {
                return ResourceManager.GetString("CardMediaType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Касса.
        /// </summary>
        public static string CashDesk {
            get {
                return ResourceManager.GetString("CashDesk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контроль.
        /// </summary>
        public static string Checkpoint {
            get {
                return ResourceManager.GetString("Checkpoint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория клиента.
        /// </summary>
        public static string ClientCategory {
            get {
                return ResourceManager.GetString("ClientCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Товар.
        /// </summary>
        public static string CountGoods {
            get {
                return ResourceManager.GetString("CountGoods", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория товара.
        /// </summary>
        public static string CountGoodsCategory {
            get {
                return ResourceManager.GetString("CountGoodsCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Билет.
        /// </summary>
        public static string CountTicket {
            get {
                return ResourceManager.GetString("CountTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип билета.
        /// </summary>
        public static string CountTicketType {
            get {
                return ResourceManager.GetString("CountTicketType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип билета.
        /// </summary>
        public static string CountTicketTypeStock {
            get {
                return ResourceManager.GetString("CountTicketTypeStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Несл. ед.
        /// </summary>
        public static string Currency {
            get {
                return ResourceManager.GetString("Currency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дисконт.
        /// </summary>
        public static string Discount {
            get {
                return ResourceManager.GetString("Discount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дисконтная карта.
        /// </summary>
        public static string DiscountCard {
            get {
                return ResourceManager.GetString("DiscountCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип дисконта.
        /// </summary>
        public static string DiscountType {
            get {
                return ResourceManager.GetString("DiscountType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Объект.
        /// </summary>
        public static string Facility {
            get {
                return ResourceManager.GetString("Facility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип объекта.
        /// </summary>
        public static string FacilityType {
            get {
                return ResourceManager.GetString("FacilityType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Страховка.
        /// </summary>
        public static string Insurance {
            get {
                return ResourceManager.GetString("Insurance", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория страховки.
        /// </summary>
        public static string InsuranceCategory {
            get {
                return ResourceManager.GetString("InsuranceCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Инвентарь.
        /// </summary>
        public static string Inventory {
            get {
                return ResourceManager.GetString("Inventory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Группа инвентаря.
        /// </summary>
        public static string InventoryGroup {
            get {
                return ResourceManager.GetString("InventoryGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Касса ККМ.
        /// </summary>
        public static string Kkm {
            get {
                return ResourceManager.GetString("Kkm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Курсовка.
        /// </summary>
        public static string Kursovka {
            get {
                return ResourceManager.GetString("Kursovka", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Позиция курсовки.
        /// </summary>
        public static string KursovkaDetail {
            get {
                return ResourceManager.GetString("KursovkaDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Секция.
        /// </summary>
        public static string Locker {
            get {
                return ResourceManager.GetString("Locker", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип секции.
        /// </summary>
        public static string LockerType {
            get {
                return ResourceManager.GetString("LockerType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Денежные средства.
        /// </summary>
        public static string Money {
            get {
                return ResourceManager.GetString("Money", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Денежный залог.
        /// </summary>
        public static string MoneyPledge {
            get {
                return ResourceManager.GetString("MoneyPledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на .
        /// </summary>
        public static string Null {
            get {
                return ResourceManager.GetString("Null", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказ.
        /// </summary>
        public static string Order {
            get {
                return ResourceManager.GetString("Order", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Деталь заказа.
        /// </summary>
        public static string OrderDetails {
            get {
                return ResourceManager.GetString("OrderDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пакет.
        /// </summary>
        public static string Packet {
            get {
                return ResourceManager.GetString("Packet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Деталь пакета.
        /// </summary>
        public static string PacketDetail {
            get {
                return ResourceManager.GetString("PacketDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип пакета.
        /// </summary>
        public static string PacketType {
            get {
                return ResourceManager.GetString("PacketType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Платная зона.
        /// </summary>
        public static string PaidZone {
            get {
                return ResourceManager.GetString("PaidZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Платная зона время.
        /// </summary>
        public static string PaidZoneTime {
            get {
                return ResourceManager.GetString("PaidZoneTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Платная зона посещения.
        /// </summary>
        public static string PaidZoneVisit {
            get {
                return ResourceManager.GetString("PaidZoneVisit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Личная информация.
        /// </summary>
        public static string PersonalInfo {
            get {
                return ResourceManager.GetString("PersonalInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория.
        /// </summary>
        public static string ProcatCategory {
            get {
                return ResourceManager.GetString("ProcatCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория.
        /// </summary>
        public static string ProcatCategoryStock {
            get {
                return ResourceManager.GetString("ProcatCategoryStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дополнительные услуги.
        /// </summary>
        public static string ProcatService {
            get {
                return ResourceManager.GetString("ProcatService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ресурс.
        /// </summary>
        public static string Resource {
            get {
                return ResourceManager.GetString("Resource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Счетчик ресурса.
        /// </summary>
        public static string ResourceCount {
            get {
                return ResourceManager.GetString("ResourceCount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время ресурса.
        /// </summary>
        public static string ResourceTime {
            get {
                return ResourceManager.GetString("ResourceTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена.
        /// </summary>
        public static string Schedule {
            get {
                return ResourceManager.GetString("Schedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Хранимый залог.
        /// </summary>
        public static string StoredPledge {
            get {
                return ResourceManager.GetString("StoredPledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Строгий билет.
        /// </summary>
        public static string StrictTicket {
            get {
                return ResourceManager.GetString("StrictTicket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общий счет.
        /// </summary>
        public static string SuperAccount {
            get {
                return ResourceManager.GetString("SuperAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип группового счета.
        /// </summary>
        public static string SuperAccountRelationType {
            get {
                return ResourceManager.GetString("SuperAccountRelationType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тег.
        /// </summary>
        public static string Tag {
            get {
                return ResourceManager.GetString("Tag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон смены.
        /// </summary>
        public static string TimePattern {
            get {
                return ResourceManager.GetString("TimePattern", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Наборы слотов.
        /// </summary>
        public static string TimingSchedule {
            get {
                return ResourceManager.GetString("TimingSchedule", resourceCulture);
            }
        }
    }
}
