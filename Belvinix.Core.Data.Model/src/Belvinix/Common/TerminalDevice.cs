/*
 * Lists the kinds of terminal events and the terminal devices they involve; TerminalLog stores one
 * value of each and shows them as localized names.
 */
namespace Belvinix.Common
{
    /// <summary>
    /// Действие терминала
    /// </summary>
    public enum TerminalAction
    {
        Bill,
        BillAccept,
        Dispense,
        DispenseBack,
        DispenseReject,
        DispenseBackIdle,
        Coin,
        CoinAccept,
        Printer,
        Door,
        DoorAccept,
        DoorOpen,
        DoorLock,
        Device
    }

    /// <summary>
    /// Устройство терминала
    /// </summary>
    public enum TerminalDevice
    {
        Bill,
        Dispenser,
        CoinAccept,
        Printer
    }
}
