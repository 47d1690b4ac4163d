namespace Belvinix.Core.Data.Model.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или заново постройте свой VS-проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Core.Data.Model.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на Неожиданный класс-предок GroupedResourceList: {0}.
        /// </summary>
        public static string AccountStock_CreateInstances_UnexpectedCategoriesType {
            get {
                return ResourceManager.GetString("AccountStock_CreateInstances_UnexpectedCategoriesType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остаток уже не действует!.
        /// </summary>
        public static string AccountStockNotActive {
            get {
                return ResourceManager.GetString("AccountStockNotActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тариф.
        /// </summary>
        public static string AccountTag_GetAuditEntityName {
            get {
                return ResourceManager.GetString("AccountTag_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тариф.
        /// </summary>
        public static string AccountTagTariffExtension_Description {
            get {
                return ResourceManager.GetString("AccountTagTariffExtension_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;{0}&quot; в {1:dd.MM.yyyy HH:mm}.
        /// </summary>
        public static string ActivityBookingInfo_ToStringFormat {
            get {
                return ResourceManager.GetString("ActivityBookingInfo_ToStringFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на расписание борта &apos;{0}&apos;.
        /// </summary>
        public static string ActivitySchedule_GetAuditEntityNameFormat {
            get {
                return ResourceManager.GetString("ActivitySchedule_GetAuditEntityNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Страховка.
        /// </summary>
        public static string Agreement_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Agreement_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип страховки.
        /// </summary>
        public static string AgreementType_GetAuditEntityName {
            get {
                return ResourceManager.GetString("AgreementType_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый тариф.
        /// </summary>
        public static string BaseTariff_GetAuditEntityName {
            get {
                return ResourceManager.GetString("BaseTariff_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}, Режим превышения: {1}.
        /// </summary>
        public static string BaseTariff_GetDescription_TimeRegime {
            get {
                return ResourceManager.GetString("BaseTariff_GetDescription_TimeRegime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Цена определяется расписанием:
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_DayTypeScheduleTariff {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_DayTypeScheduleTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Цена определяется типом дня:.
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_DayTypeTariff {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_DayTypeTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Этот вид тарифа не найден.
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_NoTariff {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_NoTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Цена определяется расписанием:.
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_ScheduleTariff {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_ScheduleTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Цена не зависит от времени..
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_SimpleTariff {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_SimpleTariff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}. Продукт имеет базовую цену и ряд доп тарифов.
        /// </summary>
        public static string BaseTariff_GetUserFriendlyTariffDescr_TariffEx {
            get {
                return ResourceManager.GetString("BaseTariff_GetUserFriendlyTariffDescr_TariffEx", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для вида тарифа &apos;{0}&apos; задан недопустимый вид товара &apos;{1}&apos;..
        /// </summary>
        public static string BaseTariff_TargetGoodType_ErrorFormat {
            get {
                return ResourceManager.GetString("BaseTariff_TargetGoodType_ErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} по тарифу {3}, тариф с {1}, тариф по {2}.
        /// </summary>
        public static string BaseTariff_ToString_Format {
            get {
                return ResourceManager.GetString("BaseTariff_ToString_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на бонус {0}% по продаже.
        /// </summary>
        public static string Bonus_Name_BonusFormat {
            get {
                return ResourceManager.GetString("Bonus_Name_BonusFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бронь.
        /// </summary>
        public static string Booking_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Booking_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Этот остаток будет использован для продления брони, так как бронь уже закончилась.
        /// </summary>
        public static string BookingAccountStock_Description_EndedButNotUsed {
            get {
                return ResourceManager.GetString("BookingAccountStock_Description_EndedButNotUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Календарь.
        /// </summary>
        public static string Calendar_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Calendar_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Календарный день.
        /// </summary>
        public static string CalendarDay_GetAuditEntityName {
            get {
                return ResourceManager.GetString("CalendarDay_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Карта.
        /// </summary>
        public static string Card_ToString_Card {
            get {
                return ResourceManager.GetString("Card_ToString_Card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} {1} {2}.
        /// </summary>
        public static string CardFormat {
            get {
                return ResourceManager.GetString("CardFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Один на клиента.
        /// </summary>
        public static string CardMediaTypeExtendedData_Desctiption_OnePerClient {
            get {
                return ResourceManager.GetString("CardMediaTypeExtendedData_Desctiption_OnePerClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}(краткое обозначение: &quot;{1}&quot;, длина: {2}, паттерн: &quot;{3}&quot;).
        /// </summary>
        public static string CardRegex_ToStringFormat {
            get {
                return ResourceManager.GetString("CardRegex_ToStringFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на нет ограничений.
        /// </summary>
        public static string CategoriedPassLimitedAccountStockBase_CanPass_NoLimits {
            get {
                return ResourceManager.GetString("CategoriedPassLimitedAccountStockBase_CanPass_NoLimits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на осталось {0} проходов.
        /// </summary>
        public static string CategoriedPassLimitedAccountStockBase_CanPass_PassesLeftFormat {
            get {
                return ResourceManager.GetString("CategoriedPassLimitedAccountStockBase_CanPass_PassesLeftFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Клиент с категорией {0} не имеет доступа к точке обслуживания {1}..
        /// </summary>
        public static string CheckServicePointRightActivity_AssertSpRights_ClientHasNoRightLong {
            get {
                return ResourceManager.GetString("CheckServicePointRightActivity_AssertSpRights_ClientHasNoRightLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У клиента нет доступа к точке обслуживания {0}..
        /// </summary>
        public static string CheckServicePointRightActivity_AssertSpRights_ClientHasNoRightShort {
            get {
                return ResourceManager.GetString("CheckServicePointRightActivity_AssertSpRights_ClientHasNoRightShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Точка обслуживания {0} не сконфигурирована.
        ///
        ///Обратитесь к администратору системы..
        /// </summary>
        public static string CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredLong {
            get {
                return ResourceManager.GetString("CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredLong", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Точка обслуживания {0} не сконфигурирована.
        /// </summary>
        public static string CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredShort {
            get {
                return ResourceManager.GetString("CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория клиента.
        /// </summary>
        public static string ClientCategory_GetAuditEntityName {
            get {
                return ResourceManager.GetString("ClientCategory_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Базовый тариф.
        /// </summary>
        public static string ClientCategoryTariffExtension_Description_NoCategory {
            get {
                return ResourceManager.GetString("ClientCategoryTariffExtension_Description_NoCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} по тарифу {1}.
        /// </summary>
        public static string Controller_Name_Format {
            get {
                return ResourceManager.GetString("Controller_Name_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использован {0} раз из {1}. {2}.
        /// </summary>
        public static string CountTicket_CanPass_Used {
            get {
                return ResourceManager.GetString("CountTicket_CanPass_Used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цена.
        /// </summary>
        public static string DayTariffExtension_Description_NoDayType {
            get {
                return ResourceManager.GetString("DayTariffExtension_Description_NoDayType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип дня.
        /// </summary>
        public static string DayType_GetAuditEntityName {
            get {
                return ResourceManager.GetString("DayType_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на 0.
        /// </summary>
        public static string DiscountCardLookupView_Discount_NorSet {
            get {
                return ResourceManager.GetString("DiscountCardLookupView_Discount_NorSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отображать сообщения об ошибках.
        /// </summary>
        public static string DisplayError {
            get {
                return ResourceManager.GetString("DisplayError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на География.
        /// </summary>
        public static string Geography_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Geography_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на из.
        /// </summary>
        public static string got {
            get {
                return ResourceManager.GetString("got", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на страховка, осталось {0}.
        /// </summary>
        public static string Insurance_Description_TimeLeft {
            get {
                return ResourceManager.GetString("Insurance_Description_TimeLeft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на страховка заканчивается {0}.
        /// </summary>
        public static string Insurance_Description_WillEndSoon {
            get {
                return ResourceManager.GetString("Insurance_Description_WillEndSoon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} может быть только {1}.
        /// </summary>
        public static string ITimableExtensions_IsValidForDate_HoldFormat {
            get {
                return ResourceManager.GetString("ITimableExtensions_IsValidForDate_HoldFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продукт не имеет временных ограничений.
        /// </summary>
        public static string ITimableExtensions_NoTimingSchedule {
            get {
                return ResourceManager.GetString("ITimableExtensions_NoTimingSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Указанная дата не попадает в расписание продукта.
        /// </summary>
        public static string ITimableExtensions_TimePatternIsNotApplied {
            get {
                return ResourceManager.GetString("ITimableExtensions_TimePatternIsNotApplied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверное время {0}. Должно быть в пределах {1} - {2}.
        /// </summary>
        public static string ITimableExtensions_WrongTime {
            get {
                return ResourceManager.GetString("ITimableExtensions_WrongTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ККМ.
        /// </summary>
        public static string Kkm_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Kkm_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}(валюта).
        /// </summary>
        public static string Money_Name_Format {
            get {
                return ResourceManager.GetString("Money_Name_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ни разу.
        /// </summary>
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без имени.
        /// </summary>
        public static string NoName {
            get {
                return ResourceManager.GetString("NoName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на неназванный объект.
        /// </summary>
        public static string NoName2 {
            get {
                return ResourceManager.GetString("NoName2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}(заказ).
        /// </summary>
        public static string Order_Name_Format {
            get {
                return ResourceManager.GetString("Order_Name_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время кровати на {0}?.
        /// </summary>
        public static string PaidZoneTime_Name {
            get {
                return ResourceManager.GetString("PaidZoneTime_Name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расширенные данные.
        /// </summary>
        public static string PayMeanExtendedData_Desctiption_ExtendedProperties {
            get {
                return ResourceManager.GetString("PayMeanExtendedData_Desctiption_ExtendedProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на требует печати формы.
        /// </summary>
        public static string PayMeanExtendedData_ToString_NeedsProint {
            get {
                return ResourceManager.GetString("PayMeanExtendedData_ToString_NeedsProint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон формы оформления: &quot;{0}&quot;.
        /// </summary>
        public static string PayMeanExtendedData_ToString_OnlineTemplate {
            get {
                return ResourceManager.GetString("PayMeanExtendedData_ToString_OnlineTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на шаблоны печати: {0}.
        /// </summary>
        public static string PayMeanExtendedData_ToString_PrintTemplates {
            get {
                return ResourceManager.GetString("PayMeanExtendedData_ToString_PrintTemplates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип эл полосы.
        /// </summary>
        public static string PlaceTypeTariffExtension_Description {
            get {
                return ResourceManager.GetString("PlaceTypeTariffExtension_Description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите имя клиента.
        /// </summary>
        public static string Please_Fill_Firstname_Field {
            get {
                return ResourceManager.GetString("Please_Fill_Firstname_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите фамилию клиента.
        /// </summary>
        public static string Please_Fill_LastName_Field {
            get {
                return ResourceManager.GetString("Please_Fill_LastName_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите телефон клиента.
        /// </summary>
        public static string Please_Fill_Phone_Field {
            get {
                return ResourceManager.GetString("Please_Fill_Phone_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Укажите отчество клиента.
        /// </summary>
        public static string Please_Fill_SecondName_Field {
            get {
                return ResourceManager.GetString("Please_Fill_SecondName_Field", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} во время расчета цены по тарифу {1} для товара {2}.
        /// </summary>
        public static string PriceCalculator_Calculate_GeneralError {
            get {
                return ResourceManager.GetString("PriceCalculator_Calculate_GeneralError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}(читатель).
        /// </summary>
        public static string Reader_Name_Format {
            get {
                return ResourceManager.GetString("Reader_Name_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на возращен.
        /// </summary>
        public static string returned {
            get {
                return ResourceManager.GetString("returned", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расписание.
        /// </summary>
        public static string Schedule_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Schedule_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на С {1}{0}по {2}.
        /// </summary>
        public static string Schedule_UserFriendlyDescription_Format1 {
            get {
                return ResourceManager.GetString("Schedule_UserFriendlyDescription_Format1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на и с {1}{0}по {2}.
        /// </summary>
        public static string Schedule_UserFriendlyDescription_Format2 {
            get {
                return ResourceManager.GetString("Schedule_UserFriendlyDescription_Format2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Расписание.
        /// </summary>
        public static string ScheduleTariffExtension_Description_NoSchedule {
            get {
                return ResourceManager.GetString("ScheduleTariffExtension_Description_NoSchedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Конфигурация перевозки.
        /// </summary>
        public static string SkiRuleDataObject_GetAuditEntityName {
            get {
                return ResourceManager.GetString("SkiRuleDataObject_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} абонемент({1}), не активизирован.
        /// </summary>
        public static string StockHelper_GetTicketOrAbonementDesctiption__NotActivated {
            get {
                return ResourceManager.GetString("StockHelper_GetTicketOrAbonementDesctiption__NotActivated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ({1}), на один раз.
        /// </summary>
        public static string StockHelper_GetTicketOrAbonementDesctiption_1time {
            get {
                return ResourceManager.GetString("StockHelper_GetTicketOrAbonementDesctiption_1time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ({1}), на {2} раза.
        /// </summary>
        public static string StockHelper_GetTicketOrAbonementDesctiption_2_4_time {
            get {
                return ResourceManager.GetString("StockHelper_GetTicketOrAbonementDesctiption_2_4_time", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ({1}), c {2}.
        /// </summary>
        public static string StockHelper_GetTicketOrAbonementDesctiption_FromTime {
            get {
                return ResourceManager.GetString("StockHelper_GetTicketOrAbonementDesctiption_FromTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} ({1}), до {2}.
        /// </summary>
        public static string StockHelper_GetTicketOrAbonementDesctiption_ToTime {
            get {
                return ResourceManager.GetString("StockHelper_GetTicketOrAbonementDesctiption_ToTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Идентификатор клиента: {0}.
        /// </summary>
        public static string StoredPledge_ClientIdFromat {
            get {
                return ResourceManager.GetString("StoredPledge_ClientIdFromat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Строгий билетный ресурс.
        /// </summary>
        public static string StrictTicketReel_GetAuditEntityName {
            get {
                return ResourceManager.GetString("StrictTicketReel_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Владелец {0}.
        /// </summary>
        public static string SuperAccount_ToString_Client {
            get {
                return ResourceManager.GetString("SuperAccount_ToString_Client", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Организация владелец {0}.
        /// </summary>
        public static string SuperAccount_ToString_Org {
            get {
                return ResourceManager.GetString("SuperAccount_ToString_Org", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продавец {0}.
        /// </summary>
        public static string SuperAccount_ToString_Stuff {
            get {
                return ResourceManager.GetString("SuperAccount_ToString_Stuff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь суперсчетов.
        /// </summary>
        public static string SuperAccountRelationType_GetAuditEntityName {
            get {
                return ResourceManager.GetString("SuperAccountRelationType_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Метка.
        /// </summary>
        public static string Tag_GetAuditEntityName {
            get {
                return ResourceManager.GetString("Tag_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Параметры расчета:.
        /// </summary>
        public static string TariffExtensionBase_AppendDescrition_ExtensionsOpen {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendDescrition_ExtensionsOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значения:.
        /// </summary>
        public static string TariffExtensionBase_AppendDescrition_ValuesOpen {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendDescrition_ValuesOpen", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Разрешено.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Allow {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Allow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Распорядитель.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Attendant {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Attendant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавлятть бонус.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_CanAddBonus {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_CanAddBonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коэффициент.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Coeff {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Coeff", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма к оплате.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_CompletePay {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_CompletePay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Макс.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Max {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Max", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мин.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Min {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Min", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очередность.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_OrderOfPayments {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_OrderOfPayments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доп тариф.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Overdraft {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Overdraft", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Округление.
        /// </summary>
        public static string TariffExtensionBase_AppendFields_Round {
            get {
                return ResourceManager.GetString("TariffExtensionBase_AppendFields_Round", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цена {0}.
        /// </summary>
        public static string TariffExtensionBase_Description_Price {
            get {
                return ResourceManager.GetString("TariffExtensionBase_Description_Price", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тариф.
        /// </summary>
        public static string TariffExtensionBase_GetAuditEntityName {
            get {
                return ResourceManager.GetString("TariffExtensionBase_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тариф должен быть больше нуля..
        /// </summary>
        public static string TariffExtensionBase_MoreThanZero {
            get {
                return ResourceManager.GetString("TariffExtensionBase_MoreThanZero", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0}  тариф: {3}.
        /// </summary>
        public static string TariffExtensionBase_ToString_Format {
            get {
                return ResourceManager.GetString("TariffExtensionBase_ToString_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задержанный процесс.
        /// </summary>
        public static string TimableHold_GetAuditEntityName {
            get {
                return ResourceManager.GetString("TimableHold_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действует с {0:hh:mm}, до {1:hh:mm}.
        /// </summary>
        public static string TimingInterval_DayDescription_Format {
            get {
                return ResourceManager.GetString("TimingInterval_DayDescription_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действует {0} -  с {1:dd.MM.yy hh:mm} по {2:dd.MM.yy hh:mm}.
        /// </summary>
        public static string TimingInterval_Description_Format {
            get {
                return ResourceManager.GetString("TimingInterval_Description_Format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действует {0}  с {1}  по  {2}.
        /// </summary>
        public static string TimingInterval_Description_Format2 {
            get {
                return ResourceManager.GetString("TimingInterval_Description_Format2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время действия интервала не определено..
        /// </summary>
        public static string TimingInterval_Description_Undefined {
            get {
                return ResourceManager.GetString("TimingInterval_Description_Undefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал действия тарифа.
        /// </summary>
        public static string TimingInterval_GetAuditEntityName {
            get {
                return ResourceManager.GetString("TimingInterval_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По тарифу {0}-{1}.
        /// </summary>
        public static string TimingSchedule_Desctiption_DayType {
            get {
                return ResourceManager.GetString("TimingSchedule_Desctiption_DayType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на в день({0} - {1}){2}.
        /// </summary>
        public static string TimingSchedule_Desctiption_InDay {
            get {
                return ResourceManager.GetString("TimingSchedule_Desctiption_InDay", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на .
        /// </summary>
        public static string TimingSchedule_Desctiption_NoExtension {
            get {
                return ResourceManager.GetString("TimingSchedule_Desctiption_NoExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на с {0}  по {1}{2}.
        /// </summary>
        public static string TimingSchedule_Desctiption_Period {
            get {
                return ResourceManager.GetString("TimingSchedule_Desctiption_Period", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на по расписанию &quot;{0}&quot;.
        /// </summary>
        public static string TimingSchedule_Desctiption_Schedule {
            get {
                return ResourceManager.GetString("TimingSchedule_Desctiption_Schedule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал действия тарифа.
        /// </summary>
        public static string TimingSchedule_GetAuditEntityName {
            get {
                return ResourceManager.GetString("TimingSchedule_GetAuditEntityName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доп. опции клиента.
        /// </summary>
        public static string UserExtension_GetAuditEntityName {
            get {
                return ResourceManager.GetString("UserExtension_GetAuditEntityName", resourceCulture);
            }
        }
    }
}
