namespace Belvinix.Core.SkiLease
{
    using System;

    /// <summary>
    /// Типы кодов, принимаемых "Процат-лайт"
    /// </summary>
    [Flags]
    public enum CodeTypes
    {
        /// <summary>
        /// Пусто.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Код аккаунта
        /// </summary>
        Operator = 0x0001,

        /// <summary>
        /// Код аккаунта
        /// </summary>
        Client = 0x0102,

        /// <summary>
        /// Код дисконтной карты
        /// </summary>
        DiscountCard = 0x0104,

        /// <summary>
        /// Код карты организации
        /// </summary>
        OrganizationCard = 0x0108,

        /// <summary>
        /// Код корпоротивной карты
        /// </summary>
        StuffCard = 0x0110,

        /// <summary>
        /// Штрих-код инвентаря
        /// </summary>
        Inventory = 0x0201,

        /// <summary>
        /// Штрих-код группы инвентаря
        /// </summary>
        InventoryGroup = 0x0202,

        /// <summary>
        /// Код заказа
        /// </summary>
        ReservationOrder = 0x0204,

        /// <summary>
        /// Отмена действия
        /// </summary>
        CommandCancel = 0x00010001,

        /// <summary>
        /// This is in the command group. CommandCancel | CommandStoredPledge equals
        /// CommandCashierAllow (0x00010003), so command codes cannot be combined as flags. Members
        /// also share bits, so HasFlag(Operator) is true for Inventory (0x0201). Compare whole
        /// values instead.
        /// </summary>
        CommandStoredPledge = 0x00010002,

        /// <summary>
        /// Разрешить продолжение работы с некорректным состоянием операционного дня.
        /// </summary>
        CommandCashierAllow = 0x00010003
    }

}
