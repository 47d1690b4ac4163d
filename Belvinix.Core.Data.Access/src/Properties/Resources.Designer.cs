namespace Belvinix.Core.Data.Access.Properties {
    using System.Diagnostics;

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Core.Data.Access.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Указана карта без кода.
        /// </summary>
        internal static string CardAccessorBase_CardWithoutCode {
            get {
                return ResourceManager.GetString("CardAccessorBase_CardWithoutCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to generate unique card.
        /// </summary>
        internal static string CardGenerator_ErrorGeneratingUniqueCode {
            get {
                return ResourceManager.GetString("CardGenerator_ErrorGeneratingUniqueCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Указанное значение MatrixTrigrams &quot;{0}&quot; не является генерируемым. Смотрите описание функции CheckLegalMatrixTrigrammValue.
        /// </summary>
        internal static string CardGenerator_Generate_MTIsNotGeneratableFormat {
            get {
                return ResourceManager.GetString("CardGenerator_Generate_MTIsNotGeneratableFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверная длина MatrixTrigram формата A (ожидается длина 7).
        /// </summary>
        internal static string CardGenerator_Generate_MTWrongLength1 {
            get {
                return ResourceManager.GetString("CardGenerator_Generate_MTWrongLength1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверная длина MatrixTrigram формата B (ожидается длина 10).
        /// </summary>
        internal static string CardGenerator_Generate_MTWrongLength2 {
            get {
                return ResourceManager.GetString("CardGenerator_Generate_MTWrongLength2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неизвестный алгоритм &quot;{0}&quot;.
        /// </summary>
        internal static string CardGenerator_Generate_UnknownAlgorithm {
            get {
                return ResourceManager.GetString("CardGenerator_Generate_UnknownAlgorithm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Неверный формат исходного кода карты: &quot;{0}&quot; (ожидается 6 цифр).
        /// </summary>
        internal static string CardGenerator_WrongCardSeedFormat {
            get {
                return ResourceManager.GetString("CardGenerator_WrongCardSeedFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to В процессе формирования выгрузки произошла ошибка: {0}.
        /// </summary>
        internal static string ExportAccessor_ErrorGroupingData {
            get {
                return ResourceManager.GetString("ExportAccessor_ErrorGroupingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Не установлен номер накладной.
        /// </summary>
        internal static string ExportAccessor_NNNotSet {
            get {
                return ResourceManager.GetString("ExportAccessor_NNNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Операция пуста-1.
        /// </summary>
        internal static string ExportAccessor_SelectOperations_EmptyDetails {
            get {
                return ResourceManager.GetString("ExportAccessor_SelectOperations_EmptyDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ошибка выборки операций для расчета приходов - {0}.
        /// </summary>
        internal static string ExportAccessor_SelectOperations_GeneralError {
            get {
                return ResourceManager.GetString("ExportAccessor_SelectOperations_GeneralError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Могут отсутствовать права на добавление записи в таблицу.
        /// </summary>
        internal static string InsertFailsException {
            get {
                return ResourceManager.GetString("InsertFailsException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Абонементы.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Abonements {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Abonements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Абонементы/Бонусы.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Bonus {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Карты.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Card {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Подсчет товара.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_CountGoods {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_CountGoods", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Залоги.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Deposit {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Deposit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Скидки.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Discount {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Discount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Инструкторы, тренеры..
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Facility {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Facility", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Инструкторы, тренеры.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Instructors {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Instructors", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ТМЦ.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Inventory {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Inventory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ячейки.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Lockers {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Lockers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Комплекты.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Packet {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Packet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Платные зоны.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_PaidZone {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_PaidZone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Трюки.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Tickets {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Tickets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Страховки.
        /// </summary>
        internal static string LookupInterfaceManager_GetFolderName_Страховки_ {
            get {
                return ResourceManager.GetString("LookupInterfaceManager_GetFolderName_Страховки_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No {0} TariffID = {1} tariff found..
        /// </summary>
        internal static string PriceManager_Calculate_NoTariffFor_0_and_1 {
            get {
                return ResourceManager.GetString("PriceManager_Calculate_NoTariffFor_0_and_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No tariff for discount {0} found..
        /// </summary>
        internal static string PriceManager_CalculateDiscount_NoTariffForDiscount_0 {
            get {
                return ResourceManager.GetString("PriceManager_CalculateDiscount_NoTariffForDiscount_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No {0} TariffID = item tariff found.
        /// </summary>
        internal static string PriceManager_CalculatePercentable_NoTariffFor_0 {
            get {
                return ResourceManager.GetString("PriceManager_CalculatePercentable_NoTariffFor_0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Good is not set.
        /// </summary>
        internal static string PriceManager_GoodIsNotSet {
            get {
                return ResourceManager.GetString("PriceManager_GoodIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No tariffs calendar is set.
        /// </summary>
        internal static string PriceManager_NoCalendarIsSet {
            get {
                return ResourceManager.GetString("PriceManager_NoCalendarIsSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No default currency is set.
        /// </summary>
        internal static string PriceManager_NoDefaultCurrency {
            get {
                return ResourceManager.GetString("PriceManager_NoDefaultCurrency", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Audit.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Audit {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Audit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей BookingSpan.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_BookingSpan {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_BookingSpan", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Check.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Check {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Check", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Clients.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Clients {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Clients", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выключение записей DeactivateRights.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_DeactivateRights {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_DeactivateRights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Defects.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Defects {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Defects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При удалении клиента {0} возникла ошибка.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_ErrorDeletingClient {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_ErrorDeletingClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей GlobalId.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_GlobalId {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_GlobalId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей HardwareEvents.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_HardwareEvents {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_HardwareEvents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Kursovka.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Kursovka {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Kursovka", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей LeaseOrders.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_LeaseOrders {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_LeaseOrders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей LeaseReservation.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_LeaseReservation {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_LeaseReservation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей MoneyPledge.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_MoneyPledge {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_MoneyPledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Удаление записей Transactions.
        /// </summary>
        internal static string SkiDbMaintenance_DoDataDelete_Transactions {
            get {
                return ResourceManager.GetString("SkiDbMaintenance_DoDataDelete_Transactions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Выключение индексов записей {0}.
        /// </summary>
        internal static string SkiDbMaintenanceHelper_DisableIndex {
            get {
                return ResourceManager.GetString("SkiDbMaintenanceHelper_DisableIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При удалении клиента {0} возникла ошибка:{1}.
        /// </summary>
        internal static string SkiDbMaintenanceHelper_DoDataDelete_ErrorDelecingClient {
            get {
                return ResourceManager.GetString("SkiDbMaintenanceHelper_DoDataDelete_ErrorDelecingClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to При удалении записи {0} {1} возникла ошибка {2}.
        /// </summary>
        internal static string SkiDbMaintenanceHelper_DoDataDelete_ErrorDeletingStock {
            get {
                return ResourceManager.GetString("SkiDbMaintenanceHelper_DoDataDelete_ErrorDeletingStock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Сохранение карты для клиента {0}.
        /// </summary>
        internal static string SkiDbMaintenanceHelper_DoDataDelete_StoredPledge {
            get {
                return ResourceManager.GetString("SkiDbMaintenanceHelper_DoDataDelete_StoredPledge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Включение индексов записей {0}.
        /// </summary>
        internal static string SkiDbMaintenanceHelper_RestoreIndex {
            get {
                return ResourceManager.GetString("SkiDbMaintenanceHelper_RestoreIndex", resourceCulture);
            }
        }
    }
}
