namespace Belvinix.Core.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Belvinix.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AbonementController_CheckAbonements_abonement {
            get {
                return ResourceManager.GetString("AbonementController_CheckAbonements_abonement", resourceCulture);
            }
        }
        
        public static string AccountStockIsNotSupportedFormat {
            get {
                return ResourceManager.GetString("AccountStockIsNotSupportedFormat", resourceCulture);
            }
        }
        
        public static string ActivityBookingInfoHelper_CalcBookingCost_BookingDenied {
            get {
                return ResourceManager.GetString("ActivityBookingInfoHelper_CalcBookingCost_BookingDenied", resourceCulture);
            }
        }
        
        public static string ActPeriodTerminator_BeginEnd_Format {
            get {
                return ResourceManager.GetString("ActPeriodTerminator_BeginEnd_Format", resourceCulture);
            }
        }
        
        public static string ActPeriodTerminator_TimeEnd_Fromat {
            get {
                return ResourceManager.GetString("ActPeriodTerminator_TimeEnd_Fromat", resourceCulture);
            }
        }
        
        public static string ActPeriodTerminator_TimeIsEnded {
            get {
                return ResourceManager.GetString("ActPeriodTerminator_TimeIsEnded", resourceCulture);
            }
        }
        
        public static string ActPeriodTerminator_TryingActivateErliar_Format1 {
            get {
                return ResourceManager.GetString("ActPeriodTerminator_TryingActivateErliar_Format1", resourceCulture);
            }
        }
        
        public static string ActPeriodTerminator_TryingActivateErliar_Format2 {
            get {
                return ResourceManager.GetString("ActPeriodTerminator_TryingActivateErliar_Format2", resourceCulture);
            }
        }
        
        public static string Amount_must_be_1_for_linked_stocks {
            get {
                return ResourceManager.GetString("Amount_must_be_1_for_linked_stocks", resourceCulture);
            }
        }
        
        public static string BlocksHelper_CanPass {
            get {
                return ResourceManager.GetString("BlocksHelper_CanPass", resourceCulture);
            }
        }
        
        public static string BlocksHelper_CanRegister {
            get {
                return ResourceManager.GetString("BlocksHelper_CanRegister", resourceCulture);
            }
        }
        
        public static string BlocksHelper_CloseResources {
            get {
                return ResourceManager.GetString("BlocksHelper_CloseResources", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyNotStuff {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyNotStuff", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyReaderAccess_ForOneTime {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyReaderAccess_ForOneTime", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyReaderAccess_NotForOneTime {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyReaderAccess_NotForOneTime", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyStuffWithoutBooking {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyStuffWithoutBooking", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyWithDebt_Format {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyWithDebt_Format", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyWithInventory {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyWithInventory", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyWithLockerFormat {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyWithLockerFormat", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyWithoutStoredPledge {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyWithoutStoredPledge", resourceCulture);
            }
        }
        
        public static string BlocksHelper_DenyWithStoredPledge {
            get {
                return ResourceManager.GetString("BlocksHelper_DenyWithStoredPledge", resourceCulture);
            }
        }
        
        public static string BlocksHelper_GetOutOfZone {
            get {
                return ResourceManager.GetString("BlocksHelper_GetOutOfZone", resourceCulture);
            }
        }
        
        public static string BlocksHelper_GetStoredPledge {
            get {
                return ResourceManager.GetString("BlocksHelper_GetStoredPledge", resourceCulture);
            }
        }
        
        public static string BlocksHelper_IsBlocked {
            get {
                return ResourceManager.GetString("BlocksHelper_IsBlocked", resourceCulture);
            }
        }
        
        public static string BlocksHelper_SkipCloseAccount_AttendantInZone {
            get {
                return ResourceManager.GetString("BlocksHelper_SkipCloseAccount_AttendantInZone", resourceCulture);
            }
        }
        
        public static string BookingTransferController_DecideSellFacilityForBooking_BookingTariffDeny {
            get {
                return ResourceManager.GetString("BookingTransferController_DecideSellFacilityForBooking_BookingTariffDeny", resourceCulture);
            }
        }
        
        public static string BookingTransferController_DecideSellFacilityForBooking_InvalidBookingForPay {
            get {
                return ResourceManager.GetString("BookingTransferController_DecideSellFacilityForBooking_InvalidBookingForPay", resourceCulture);
            }
        }
        
        public static string BookingTransferController_DecideSellFacilityForBooking_NoBooking {
            get {
                return ResourceManager.GetString("BookingTransferController_DecideSellFacilityForBooking_NoBooking", resourceCulture);
            }
        }
        
        public static string BookingTransferController_PreDecideBookingSell_NoDefaultTemplate {
            get {
                return ResourceManager.GetString("BookingTransferController_PreDecideBookingSell_NoDefaultTemplate", resourceCulture);
            }
        }
        
        public static string BookingTransferController_PreDecideBookingSell_PlaceCannotBeBooked {
            get {
                return ResourceManager.GetString("BookingTransferController_PreDecideBookingSell_PlaceCannotBeBooked", resourceCulture);
            }
        }
        
        public static string CardActivity_CreateCardActivity_PledgeIsDeniedByTariff {
            get {
                return ResourceManager.GetString("CardActivity_CreateCardActivity_PledgeIsDeniedByTariff", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_AlreadyMooved {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_AlreadyMooved", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_CardOperationIsInvalid {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_CardOperationIsInvalid", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_MovingToSameOwner {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_MovingToSameOwner", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_OwnedByAnotherClient {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_OwnedByAnotherClient", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_ReturnFormOrganisation {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_ReturnFormOrganisation", resourceCulture);
            }
        }
        
        public static string CardActivity_IfCardOperationNotValid_ReturnNotToOrganisation {
            get {
                return ResourceManager.GetString("CardActivity_IfCardOperationNotValid_ReturnNotToOrganisation", resourceCulture);
            }
        }
        
        public static string CardCodeConvertResultFormat {
            get {
                return ResourceManager.GetString("CardCodeConvertResultFormat", resourceCulture);
            }
        }
        
        public static string CardIsGivenToAnotherClient {
            get {
                return ResourceManager.GetString("CardIsGivenToAnotherClient", resourceCulture);
            }
        }
        
        public static string CardOrganisationNotSet {
            get {
                return ResourceManager.GetString("CardOrganisationNotSet", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosCashierRegistration {
            get {
                return ResourceManager.GetString("CashControlLog_PosCashierRegistration", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosDiscountForReceipt {
            get {
                return ResourceManager.GetString("CashControlLog_PosDiscountForReceipt", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosDiscountForReceipt_ {
            get {
                return ResourceManager.GetString("CashControlLog_PosDiscountForReceipt_", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosNewReceiptInclusion {
            get {
                return ResourceManager.GetString("CashControlLog_PosNewReceiptInclusion", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosNewReceiptInclusion_ {
            get {
                return ResourceManager.GetString("CashControlLog_PosNewReceiptInclusion_", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosNewReceiptReturn {
            get {
                return ResourceManager.GetString("CashControlLog_PosNewReceiptReturn", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosNewReceiptSell {
            get {
                return ResourceManager.GetString("CashControlLog_PosNewReceiptSell", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosOperationError {
            get {
                return ResourceManager.GetString("CashControlLog_PosOperationError", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosPayment {
            get {
                return ResourceManager.GetString("CashControlLog_PosPayment", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosPositionAdd {
            get {
                return ResourceManager.GetString("CashControlLog_PosPositionAdd", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosPositionCancel {
            get {
                return ResourceManager.GetString("CashControlLog_PosPositionCancel", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosReceiptCancel {
            get {
                return ResourceManager.GetString("CashControlLog_PosReceiptCancel", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosReceiptClose {
            get {
                return ResourceManager.GetString("CashControlLog_PosReceiptClose", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosSessionEnd {
            get {
                return ResourceManager.GetString("CashControlLog_PosSessionEnd", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosXReport {
            get {
                return ResourceManager.GetString("CashControlLog_PosXReport", resourceCulture);
            }
        }
        
        public static string CashControlLog_PosZReport {
            get {
                return ResourceManager.GetString("CashControlLog_PosZReport", resourceCulture);
            }
        }
        
        public static string Cashier_AddCheckEntryInternal_ScheduleNotSet {
            get {
                return ResourceManager.GetString("Cashier_AddCheckEntryInternal_ScheduleNotSet", resourceCulture);
            }
        }
        
        public static string Cashier_AddTovar_DeptClosing {
            get {
                return ResourceManager.GetString("Cashier_AddTovar_DeptClosing", resourceCulture);
            }
        }
        
        public static string Cashier_AddUnpaidTransactions_DebtFor {
            get {
                return ResourceManager.GetString("Cashier_AddUnpaidTransactions_DebtFor", resourceCulture);
            }
        }
        
        public static string Cashier_AddUnpaidTransactions_PayingDebts {
            get {
                return ResourceManager.GetString("Cashier_AddUnpaidTransactions_PayingDebts", resourceCulture);
            }
        }
        
        public static string Cashier_AddZoneInOut_NoZoneConfig {
            get {
                return ResourceManager.GetString("Cashier_AddZoneInOut_NoZoneConfig", resourceCulture);
            }
        }
        
        public static string Cashier_AddZoneInOut_Pay {
            get {
                return ResourceManager.GetString("Cashier_AddZoneInOut_Pay", resourceCulture);
            }
        }
        
        public static string Cashier_another {
            get {
                return ResourceManager.GetString("Cashier_another", resourceCulture);
            }
        }
        
        public static string Cashier_Bad {
            get {
                return ResourceManager.GetString("Cashier_Bad", resourceCulture);
            }
        }
        
        public static string Cashier_CanClose_OpenBookingSpan {
            get {
                return ResourceManager.GetString("Cashier_CanClose_OpenBookingSpan", resourceCulture);
            }
        }
        
        public static string Cashier_CanClose_OpenBookingSpanFormat {
            get {
                return ResourceManager.GetString("Cashier_CanClose_OpenBookingSpanFormat", resourceCulture);
            }
        }
        
        public static string Cashier_CardBlock {
            get {
                return ResourceManager.GetString("Cashier_CardBlock", resourceCulture);
            }
        }
        
        public static string Cashier_CheckNoEmpty {
            get {
                return ResourceManager.GetString("Cashier_CheckNoEmpty", resourceCulture);
            }
        }
        
        public static string Cashier_DiscountCard {
            get {
                return ResourceManager.GetString("Cashier_DiscountCard", resourceCulture);
            }
        }
        
        public static string Cashier_DublAccount {
            get {
                return ResourceManager.GetString("Cashier_DublAccount", resourceCulture);
            }
        }
        
        public static string Cashier_DublCard {
            get {
                return ResourceManager.GetString("Cashier_DublCard", resourceCulture);
            }
        }
        
        public static string Cashier_DublClient {
            get {
                return ResourceManager.GetString("Cashier_DublClient", resourceCulture);
            }
        }
        
        public static string Cashier_DublClose {
            get {
                return ResourceManager.GetString("Cashier_DublClose", resourceCulture);
            }
        }
        
        public static string Cashier_DublTicket {
            get {
                return ResourceManager.GetString("Cashier_DublTicket", resourceCulture);
            }
        }
        
        public static string Cashier_ErrorAccountstosk {
            get {
                return ResourceManager.GetString("Cashier_ErrorAccountstosk", resourceCulture);
            }
        }
        
        public static string Cashier_ErrorCard {
            get {
                return ResourceManager.GetString("Cashier_ErrorCard", resourceCulture);
            }
        }
        
        public static string Cashier_ErrorCashDesk {
            get {
                return ResourceManager.GetString("Cashier_ErrorCashDesk", resourceCulture);
            }
        }
        
        public static string Cashier_ErrorMediaType {
            get {
                return ResourceManager.GetString("Cashier_ErrorMediaType", resourceCulture);
            }
        }
        
        public static string Cashier_ErrorWorkflow {
            get {
                return ResourceManager.GetString("Cashier_ErrorWorkflow", resourceCulture);
            }
        }
        
        public static string Cashier_Insert_Card_NoCategory {
            get {
                return ResourceManager.GetString("Cashier_Insert_Card_NoCategory", resourceCulture);
            }
        }
        
        public static string Cashier_Inventory {
            get {
                return ResourceManager.GetString("Cashier_Inventory", resourceCulture);
            }
        }
        
        public static string Cashier_InZone {
            get {
                return ResourceManager.GetString("Cashier_InZone", resourceCulture);
            }
        }
        
        public static string Cashier_ModelError {
            get {
                return ResourceManager.GetString("Cashier_ModelError", resourceCulture);
            }
        }
        
        public static string Cashier_NewCard {
            get {
                return ResourceManager.GetString("Cashier_NewCard", resourceCulture);
            }
        }
        
        public static string Cashier_NoAbonement {
            get {
                return ResourceManager.GetString("Cashier_NoAbonement", resourceCulture);
            }
        }
        
        public static string Cashier_NoCard {
            get {
                return ResourceManager.GetString("Cashier_NoCard", resourceCulture);
            }
        }
        
        public static string Cashier_NoClient {
            get {
                return ResourceManager.GetString("Cashier_NoClient", resourceCulture);
            }
        }
        
        public static string Cashier_NoClient1 {
            get {
                return ResourceManager.GetString("Cashier_NoClient1", resourceCulture);
            }
        }
        
        public static string Cashier_NoClient2 {
            get {
                return ResourceManager.GetString("Cashier_NoClient2", resourceCulture);
            }
        }
        
        public static string Cashier_NoClient3 {
            get {
                return ResourceManager.GetString("Cashier_NoClient3", resourceCulture);
            }
        }
        
        public static string Cashier_NoClient4 {
            get {
                return ResourceManager.GetString("Cashier_NoClient4", resourceCulture);
            }
        }
        
        public static string Cashier_NoClientCard {
            get {
                return ResourceManager.GetString("Cashier_NoClientCard", resourceCulture);
            }
        }
        
        public static string Cashier_NoClose {
            get {
                return ResourceManager.GetString("Cashier_NoClose", resourceCulture);
            }
        }
        
        public static string Cashier_NoClose1 {
            get {
                return ResourceManager.GetString("Cashier_NoClose1", resourceCulture);
            }
        }
        
        public static string Cashier_NoClosePledge {
            get {
                return ResourceManager.GetString("Cashier_NoClosePledge", resourceCulture);
            }
        }
        
        public static string Cashier_NoDiscountCard {
            get {
                return ResourceManager.GetString("Cashier_NoDiscountCard", resourceCulture);
            }
        }
        
        public static string Cashier_NoMoney {
            get {
                return ResourceManager.GetString("Cashier_NoMoney", resourceCulture);
            }
        }
        
        public static string Cashier_NoNewCard {
            get {
                return ResourceManager.GetString("Cashier_NoNewCard", resourceCulture);
            }
        }
        
        public static string Cashier_NoPrice {
            get {
                return ResourceManager.GetString("Cashier_NoPrice", resourceCulture);
            }
        }
        
        public static string Cashier_NoReturn {
            get {
                return ResourceManager.GetString("Cashier_NoReturn", resourceCulture);
            }
        }
        
        public static string Cashier_NoReturnDiscount {
            get {
                return ResourceManager.GetString("Cashier_NoReturnDiscount", resourceCulture);
            }
        }
        
        public static string Cashier_NoSell {
            get {
                return ResourceManager.GetString("Cashier_NoSell", resourceCulture);
            }
        }
        
        public static string Cashier_NoTariff {
            get {
                return ResourceManager.GetString("Cashier_NoTariff", resourceCulture);
            }
        }
        
        public static string Cashier_NoTariff1 {
            get {
                return ResourceManager.GetString("Cashier_NoTariff1", resourceCulture);
            }
        }
        
        public static string Cashier_NoType {
            get {
                return ResourceManager.GetString("Cashier_NoType", resourceCulture);
            }
        }
        
        public static string Cashier_NullCard {
            get {
                return ResourceManager.GetString("Cashier_NullCard", resourceCulture);
            }
        }
        
        public static string Cashier_PaperOut {
            get {
                return ResourceManager.GetString("Cashier_PaperOut", resourceCulture);
            }
        }
        
        public static string Cashier_Pledge {
            get {
                return ResourceManager.GetString("Cashier_Pledge", resourceCulture);
            }
        }
        
        public static string Cashier_PriceCard {
            get {
                return ResourceManager.GetString("Cashier_PriceCard", resourceCulture);
            }
        }
        
        public static string Cashier_Sell {
            get {
                return ResourceManager.GetString("Cashier_Sell", resourceCulture);
            }
        }
        
        public static string Cashier_SellAbonement_UnableToSellWithoutBooking {
            get {
                return ResourceManager.GetString("Cashier_SellAbonement_UnableToSellWithoutBooking", resourceCulture);
            }
        }
        
        public static string Cashier_SellPrepare_NoCardForDebtSell {
            get {
                return ResourceManager.GetString("Cashier_SellPrepare_NoCardForDebtSell", resourceCulture);
            }
        }
        
        public static string Cashier_SellPrepareInternal_TryingToCliseDeptWithDepositIncome {
            get {
                return ResourceManager.GetString("Cashier_SellPrepareInternal_TryingToCliseDeptWithDepositIncome", resourceCulture);
            }
        }
        
        public static string Cashier_UnknownCard {
            get {
                return ResourceManager.GetString("Cashier_UnknownCard", resourceCulture);
            }
        }
        
        public static string ClientNotFoundFormat {
            get {
                return ResourceManager.GetString("ClientNotFoundFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_LeftFormat {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_LeftFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_LeftMoreFormat {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_LeftMoreFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_LengthFormat {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_LengthFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_PaidFormat {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_PaidFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_PaidMoreFormat {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_PaidMoreFormat", resourceCulture);
            }
        }
        
        public static string DecidePaidZoneEnter_GetMessageToDisplay_Pass {
            get {
                return ResourceManager.GetString("DecidePaidZoneEnter_GetMessageToDisplay_Pass", resourceCulture);
            }
        }
        
        public static string DenaidByTariff {
            get {
                return ResourceManager.GetString("DenaidByTariff", resourceCulture);
            }
        }
        
        public static string DenaidByTariff_Format {
            get {
                return ResourceManager.GetString("DenaidByTariff_Format", resourceCulture);
            }
        }
        
        public static string DiscountActivity_RegisterDiscountMoving_NoDiscountForServictPoint {
            get {
                return ResourceManager.GetString("DiscountActivity_RegisterDiscountMoving_NoDiscountForServictPoint", resourceCulture);
            }
        }
        
        public static string DiscountCard {
            get {
                return ResourceManager.GetString("DiscountCard", resourceCulture);
            }
        }
        
        public static string DiscountClientDecideActivity_DecideClientDiscount_DoDiscountForClient {
            get {
                return ResourceManager.GetString("DiscountClientDecideActivity_DecideClientDiscount_DoDiscountForClient", resourceCulture);
            }
        }
        
        public static string DiscountClientDecideActivity_DecideClientDiscount_NoDiscountForServicePoint {
            get {
                return ResourceManager.GetString("DiscountClientDecideActivity_DecideClientDiscount_NoDiscountForServicePoint", resourceCulture);
            }
        }
        
        public static string DiscountClientDecideActivity_DecideClientDiscount_NullValues {
            get {
                return ResourceManager.GetString("DiscountClientDecideActivity_DecideClientDiscount_NullValues", resourceCulture);
            }
        }
        
        public static string EndTime_less_then_StartTime {
            get {
                return ResourceManager.GetString("EndTime_less_then_StartTime", resourceCulture);
            }
        }
        
        public static string EnterTheCurrency {
            get {
                return ResourceManager.GetString("EnterTheCurrency", resourceCulture);
            }
        }
        
        public static string EntetTheCalendar {
            get {
                return ResourceManager.GetString("EntetTheCalendar", resourceCulture);
            }
        }
        
        public static string ErrorGettingClientSA {
            get {
                return ResourceManager.GetString("ErrorGettingClientSA", resourceCulture);
            }
        }
        
        public static string FacilityNotFoundForServicePointFormat {
            get {
                return ResourceManager.GetString("FacilityNotFoundForServicePointFormat", resourceCulture);
            }
        }
        
        public static string IndicateFormat2 {
            get {
                return ResourceManager.GetString("IndicateFormat2", resourceCulture);
            }
        }
        
        public static string Invalid_client {
            get {
                return ResourceManager.GetString("Invalid_client", resourceCulture);
            }
        }
        
        public static string KassirForm_AlreadyPay {
            get {
                return ResourceManager.GetString("KassirForm_AlreadyPay", resourceCulture);
            }
        }
        
        public static string KassirForm_Entry {
            get {
                return ResourceManager.GetString("KassirForm_Entry", resourceCulture);
            }
        }
        
        public static string KassirForm_Error {
            get {
                return ResourceManager.GetString("KassirForm_Error", resourceCulture);
            }
        }
        
        public static string KassirForm_Exit {
            get {
                return ResourceManager.GetString("KassirForm_Exit", resourceCulture);
            }
        }
        
        public static string KassirForm_ForEntry {
            get {
                return ResourceManager.GetString("KassirForm_ForEntry", resourceCulture);
            }
        }
        
        public static string KassirForm_ForExit {
            get {
                return ResourceManager.GetString("KassirForm_ForExit", resourceCulture);
            }
        }
        
        public static string KassirForm_InCheck {
            get {
                return ResourceManager.GetString("KassirForm_InCheck", resourceCulture);
            }
        }
        
        public static string MaxTimeTerminator_GetMaxTimesAchievedException_LessTimesFormat {
            get {
                return ResourceManager.GetString("MaxTimeTerminator_GetMaxTimesAchievedException_LessTimesFormat", resourceCulture);
            }
        }
        
        public static string MaxTimeTerminator_MaxTimesDisplatFormat {
            get {
                return ResourceManager.GetString("MaxTimeTerminator_MaxTimesDisplatFormat", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_AssertMoneyEnough_Money {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_AssertMoneyEnough_Money", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_DisplayMessafe_f0 {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_DisplayMessafe_f0", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_DisplayMessage_f2 {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_DisplayMessage_f2", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_GetMoneyNotEnoughException_Nothing {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_GetMoneyNotEnoughException_Nothing", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_GetMoneyNotEnoughException_Overdraft {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_GetMoneyNotEnoughException_Overdraft", resourceCulture);
            }
        }
        
        public static string MoneyEnoughTerminator_LongMessageFormat {
            get {
                return ResourceManager.GetString("MoneyEnoughTerminator_LongMessageFormat", resourceCulture);
            }
        }
        
        public static string MSG_ACCESS {
            get {
                return ResourceManager.GetString("MSG_ACCESS", resourceCulture);
            }
        }
        
        public static string MSG_CashierSpConfigRequest {
            get {
                return ResourceManager.GetString("MSG_CashierSpConfigRequest", resourceCulture);
            }
        }
        
        public static string MSG_CLientNotSet {
            get {
                return ResourceManager.GetString("MSG_CLientNotSet", resourceCulture);
            }
        }
        
        public static string MSG_ERROR_WHILE_CALC {
            get {
                return ResourceManager.GetString("MSG_ERROR_WHILE_CALC", resourceCulture);
            }
        }
        
        public static string MSG_LocalSpNotSet {
            get {
                return ResourceManager.GetString("MSG_LocalSpNotSet", resourceCulture);
            }
        }
        
        public static string MSG_NOT_CALCED {
            get {
                return ResourceManager.GetString("MSG_NOT_CALCED", resourceCulture);
            }
        }
        
        public static string NoMoneyOnClient {
            get {
                return ResourceManager.GetString("NoMoneyOnClient", resourceCulture);
            }
        }
        
        public static string NoTariff {
            get {
                return ResourceManager.GetString("NoTariff", resourceCulture);
            }
        }
        
        public static string NoTariff_Format {
            get {
                return ResourceManager.GetString("NoTariff_Format", resourceCulture);
            }
        }
        
        public static string PassController_GetFacility_NoServicePoint {
            get {
                return ResourceManager.GetString("PassController_GetFacility_NoServicePoint", resourceCulture);
            }
        }
        
        public static string PassController_Log_CantResellWouldBeInactive {
            get {
                return ResourceManager.GetString("PassController_Log_CantResellWouldBeInactive", resourceCulture);
            }
        }
        
        public static string PassController_Log_IndicateFormat {
            get {
                return ResourceManager.GetString("PassController_Log_IndicateFormat", resourceCulture);
            }
        }
        
        public static string PassController_Log_ResellErrorFormat {
            get {
                return ResourceManager.GetString("PassController_Log_ResellErrorFormat", resourceCulture);
            }
        }
        
        public static string PassController_Log_TryResellAbonement {
            get {
                return ResourceManager.GetString("PassController_Log_TryResellAbonement", resourceCulture);
            }
        }
        
        public static string PassController_Log_TryResellAbonement_NeedsSchedule_Format {
            get {
                return ResourceManager.GetString("PassController_Log_TryResellAbonement_NeedsSchedule_Format", resourceCulture);
            }
        }
        
        public static string PassController_MSG_INVALID_USE {
            get {
                return ResourceManager.GetString("PassController_MSG_INVALID_USE", resourceCulture);
            }
        }
        
        public static string PassController_MSG_NO_ACCESS {
            get {
                return ResourceManager.GetString("PassController_MSG_NO_ACCESS", resourceCulture);
            }
        }
        
        public static string PassController_MSG_NO_ACCESS_STRANGE {
            get {
                return ResourceManager.GetString("PassController_MSG_NO_ACCESS_STRANGE", resourceCulture);
            }
        }
        
        public static string PassController_MSG_NO_CARD {
            get {
                return ResourceManager.GetString("PassController_MSG_NO_CARD", resourceCulture);
            }
        }
        
        public static string PayBonusActivity_RegisterBonusMove_Bonus {
            get {
                return ResourceManager.GetString("PayBonusActivity_RegisterBonusMove_Bonus", resourceCulture);
            }
        }
        
        public static string PlaceTypeForm_New {
            get {
                return ResourceManager.GetString("PlaceTypeForm_New", resourceCulture);
            }
        }
        
        public static string PreBookedTill_Expired {
            get {
                return ResourceManager.GetString("PreBookedTill_Expired", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AddInventoryGroupToOrder_Giveout {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AddInventoryGroupToOrder_Giveout", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AddInventoryGroupToOrder_Return {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AddInventoryGroupToOrder_Return", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AddInventoryGroupToOrder_UnableToMakeOperation {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AddInventoryGroupToOrder_UnableToMakeOperation", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AddInventoryToOrder_InventoryAlreadyGiven {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AddInventoryToOrder_InventoryAlreadyGiven", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AddInventoryToOrder_InventoryFromAnotherOrganization {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AddInventoryToOrder_InventoryFromAnotherOrganization", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AssertInvMoveAllowed_InventoryTrashed {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AssertInvMoveAllowed_InventoryTrashed", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_AssertInvMoveAllowed_SuperAccountNotLoaded {
            get {
                return ResourceManager.GetString("ProcatMainLogic_AssertInvMoveAllowed_SuperAccountNotLoaded", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CalcCashierCall_NotEnoughMoneyForPledge {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CalcCashierCall_NotEnoughMoneyForPledge", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsg8ExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsg8ExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgClientBlockedExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgClientBlockedExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgDeactivatedInvExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgDeactivatedInvExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgInvShow1ExecuteCode_InventoryInfoShown {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgInvShow1ExecuteCode_InventoryInfoShown", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgNoCardExecuteCode_ClientHasNoCard {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgNoCardExecuteCode_ClientHasNoCard", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgOwnerNotClientExecuteCode_OrganizationsCard {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgOwnerNotClientExecuteCode_OrganizationsCard", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgUnknownCodeExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgUnknownCodeExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgWaitCashierExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgWaitCashierExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CodeMsgWrongCodeExecuteCode {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CodeMsgWrongCodeExecuteCode", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_CopyCardOwnerToOrderAndWriteMsg_OrderOpened {
            get {
                return ResourceManager.GetString("ProcatMainLogic_CopyCardOwnerToOrderAndWriteMsg_OrderOpened", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_DoReturnStoredPledgeAndWriteMsg_OrderDoneClientsDeposit {
            get {
                return ResourceManager.GetString("ProcatMainLogic_DoReturnStoredPledgeAndWriteMsg_OrderDoneClientsDeposit", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_GetDirectionFromOrderChange_OrganizationNotLoaded {
            get {
                return ResourceManager.GetString("ProcatMainLogic_GetDirectionFromOrderChange_OrganizationNotLoaded", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_GetStoredPledge_TakenInto {
            get {
                return ResourceManager.GetString("ProcatMainLogic_GetStoredPledge_TakenInto", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_InventoryDescForStore_FiveHours {
            get {
                return ResourceManager.GetString("ProcatMainLogic_InventoryDescForStore_FiveHours", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_InventoryDescForStore_OneHour {
            get {
                return ResourceManager.GetString("ProcatMainLogic_InventoryDescForStore_OneHour", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_InventoryDescForStore_TwoHours {
            get {
                return ResourceManager.GetString("ProcatMainLogic_InventoryDescForStore_TwoHours", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ManageStoredPledgeManual_Denied {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ManageStoredPledgeManual_Denied", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_MsgAuthContext_Org {
            get {
                return ResourceManager.GetString("ProcatMainLogic_MsgAuthContext_Org", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_MsgAuthContext_OrgAndServicePoint {
            get {
                return ResourceManager.GetString("ProcatMainLogic_MsgAuthContext_OrgAndServicePoint", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_OrderOpened {
            get {
                return ResourceManager.GetString("ProcatMainLogic_OrderOpened", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_PledgesReport_AbonementUsed {
            get {
                return ResourceManager.GetString("ProcatMainLogic_PledgesReport_AbonementUsed", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_PledgesReport_PledgeReturned {
            get {
                return ResourceManager.GetString("ProcatMainLogic_PledgesReport_PledgeReturned", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_PledgesReport_PledgeTaken {
            get {
                return ResourceManager.GetString("ProcatMainLogic_PledgesReport_PledgeTaken", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessClientCodeInputExecuteCode_CloseOrderWithOperatorsCard {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessClientCodeInputExecuteCode_CloseOrderWithOperatorsCard", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessClientCodeInputExecuteCode_ClosingOrderWithWrongClient {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessClientCodeInputExecuteCode_ClosingOrderWithWrongClient", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessDiscountCard_DiscountSet {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessDiscountCard_DiscountSet", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessDiscountCard_NoDiscount {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessDiscountCard_NoDiscount", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessInvForNewOm_CollisionInventory {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessInvForNewOm_CollisionInventory", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessInvForNewOm_InventoryCategoryUnsupported {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessInvForNewOm_InventoryCategoryUnsupported", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ProcessInvForNewOm_ParrallelOrders {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ProcessInvForNewOm_ParrallelOrders", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_ResetOmAndWriteMsg_CanceledByCashier {
            get {
                return ResourceManager.GetString("ProcatMainLogic_ResetOmAndWriteMsg_CanceledByCashier", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_SetValidSaInOrder_InventorynotFound {
            get {
                return ResourceManager.GetString("ProcatMainLogic_SetValidSaInOrder_InventorynotFound", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_StoredPledgeNotTaken {
            get {
                return ResourceManager.GetString("ProcatMainLogic_StoredPledgeNotTaken", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_TryGetStoredPledge_NotTaken {
            get {
                return ResourceManager.GetString("ProcatMainLogic_TryGetStoredPledge_NotTaken", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_TryReturnStoredPledge_NotReturned {
            get {
                return ResourceManager.GetString("ProcatMainLogic_TryReturnStoredPledge_NotReturned", resourceCulture);
            }
        }
        
        public static string ProcatMainLogic_TryReturnStoredPledge_ReturnedFrom {
            get {
                return ResourceManager.GetString("ProcatMainLogic_TryReturnStoredPledge_ReturnedFrom", resourceCulture);
            }
        }
        
        public static string ReturnStockOnCashdesk_Return_CantReturnDiscountCard {
            get {
                return ResourceManager.GetString("ReturnStockOnCashdesk_Return_CantReturnDiscountCard", resourceCulture);
            }
        }
        
        public static string ReturnStockOnCashdesk_Return_NotCurrentClientCard {
            get {
                return ResourceManager.GetString("ReturnStockOnCashdesk_Return_NotCurrentClientCard", resourceCulture);
            }
        }
        
        public static string ReturnStockOnCashdesk_Return_UnableToReturn_ {
            get {
                return ResourceManager.GetString("ReturnStockOnCashdesk_Return_UnableToReturn_", resourceCulture);
            }
        }
        
        public static string SellActionsControllerBase_AbonementTypeNotSet {
            get {
                return ResourceManager.GetString("SellActionsControllerBase_AbonementTypeNotSet", resourceCulture);
            }
        }
        
        public static string SellActionsControllerBase_NoBonusOnServicePoint_Format {
            get {
                return ResourceManager.GetString("SellActionsControllerBase_NoBonusOnServicePoint_Format", resourceCulture);
            }
        }
        
        public static string SellActionsControllerBase_NoMoneyOnServicePoint_Format {
            get {
                return ResourceManager.GetString("SellActionsControllerBase_NoMoneyOnServicePoint_Format", resourceCulture);
            }
        }
        
        public static string SellActionsControllerBase_NoName {
            get {
                return ResourceManager.GetString("SellActionsControllerBase_NoName", resourceCulture);
            }
        }
        
        public static string SellActionsControllerBase_TicketTypeNotSet {
            get {
                return ResourceManager.GetString("SellActionsControllerBase_TicketTypeNotSet", resourceCulture);
            }
        }
        
        public static string SellCardActivity_Sell_More {
            get {
                return ResourceManager.GetString("SellCardActivity_Sell_More", resourceCulture);
            }
        }
        
        public static string SellResourceActivity_NoOpenBookingToUpPay {
            get {
                return ResourceManager.GetString("SellResourceActivity_NoOpenBookingToUpPay", resourceCulture);
            }
        }
        
        public static string SellResourceActivity_UnableToCreateBooking {
            get {
                return ResourceManager.GetString("SellResourceActivity_UnableToCreateBooking", resourceCulture);
            }
        }
        
        public static string ServiceOrderContainsIllegalTypes {
            get {
                return ResourceManager.GetString("ServiceOrderContainsIllegalTypes", resourceCulture);
            }
        }
        
        public static string ServicePointNotFoundFormat {
            get {
                return ResourceManager.GetString("ServicePointNotFoundFormat", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Register_AlreadyTakenIn {
            get {
                return ResourceManager.GetString("StoredPledgeController_Register_AlreadyTakenIn", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Register_AuditGiven {
            get {
                return ResourceManager.GetString("StoredPledgeController_Register_AuditGiven", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Register_NoFreePlacies {
            get {
                return ResourceManager.GetString("StoredPledgeController_Register_NoFreePlacies", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_Audit {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_Audit", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_InventoryNotReturned {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_InventoryNotReturned", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_InventoryNotReturnedPosition {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_InventoryNotReturnedPosition", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_MoneyLesThenZeroe {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_MoneyLesThenZeroe", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_NotTaken {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_NotTaken", resourceCulture);
            }
        }
        
        public static string StoredPledgeController_Return_WorkingWithPlaceNotAllowded {
            get {
                return ResourceManager.GetString("StoredPledgeController_Return_WorkingWithPlaceNotAllowded", resourceCulture);
            }
        }
        
        public static string StrictTicketHelper_MakeBso_NotEnoughReel {
            get {
                return ResourceManager.GetString("StrictTicketHelper_MakeBso_NotEnoughReel", resourceCulture);
            }
        }
        
        public static string SuperAccountTimeStopController_NotFound {
            get {
                return ResourceManager.GetString("SuperAccountTimeStopController_NotFound", resourceCulture);
            }
        }
        
        public static string TariffController_Validate_WrongTariffPayMethod {
            get {
                return ResourceManager.GetString("TariffController_Validate_WrongTariffPayMethod", resourceCulture);
            }
        }
        
        public static string TransactionController_ValidateSoftwareLicense_Error {
            get {
                return ResourceManager.GetString("TransactionController_ValidateSoftwareLicense_Error", resourceCulture);
            }
        }
        
        public static string TransactionController_ValidateSoftwareLicense_Error2 {
            get {
                return ResourceManager.GetString("TransactionController_ValidateSoftwareLicense_Error2", resourceCulture);
            }
        }
        
        public static string UnknownCard {
            get {
                return ResourceManager.GetString("UnknownCard", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_LeftPassesTillFormat {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_LeftPassesTillFormat", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_AbonementFormat1 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_AbonementFormat1", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_AbonementFormat2 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_AbonementFormat2", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_BonusFormat1 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_BonusFormat1", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_BonusFormat2 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_BonusFormat2", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_BonusFormat3 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_BonusFormat3", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_BonusFormat4 {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_BonusFormat4", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_Credit {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_Credit", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_Deposit {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_Deposit", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_DepositFormat {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_DepositFormat", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_LastTime {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_LastTime", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_MoneyDisplayFormat {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_MoneyDisplayFormat", resourceCulture);
            }
        }
        
        public static string WriteToDisplayActivity_WriteToDisplay_TicketLeft {
            get {
                return ResourceManager.GetString("WriteToDisplayActivity_WriteToDisplay_TicketLeft", resourceCulture);
            }
        }
        
        public static string ZebraTestFrom_Test_ticket {
            get {
                return ResourceManager.GetString("ZebraTestFrom_Test_ticket", resourceCulture);
            }
        }
    }
}
