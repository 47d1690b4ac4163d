/*
 * COM-visible dual interfaces that a cash desk calls for card operations. IAXFarCards covers
 * connection setup, card lookup, sale, return and card count. IAXFarCards2 adds a transaction id
 * to sale and return, and IAXFarCards3 adds a bonus amount to lookup and sale. The fixed Guid
 * values are the COM identities of the interfaces, so changing one, or the order of members,
 * breaks existing callers.
 */
using System.Runtime.InteropServices;

namespace Belvinix.CashDesk.External
{
    /// <summary>
    /// COM-интерфейс карт для кассы (FarCards)
    /// </summary>
    [ComVisible(true)]
    [Guid("4436EA31-AC72-4529-84FF-0ECF353AB43B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAXFarCards
    {
        void InitDbConnection(string connectionString);

        /// <summary>
        /// ownerName and clientId are ref, so the caller passes values in and may get new ones
        /// back. The out values are outputs only.
        /// </summary>
        int GetCardInfo(string card, bool isTemplate, int cashDeskId, out bool isActive, out int discountNumber,
            out long amount, ref string ownerName, ref int clientId);

        int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount);

        int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount);

        int GetCardCount(string card, bool isTemplate);

        void Dispose();
    }

    /// <summary>
    /// Продажа и возврат с кодом транзакции
    /// </summary>
    [ComVisible(true)]
    [Guid("B612CF5F-D17E-46F1-9768-AF744EC95258")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAXFarCards2
    {
        int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId);

        int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId);
    }

    /// <summary>
    /// Бонусы: остаток бонусов карты и продажа с оплатой бонусами
    /// </summary>
    [ComVisible(true)]
    [Guid("1F2AFC86-8E39-4DF0-B326-7100E826E772")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAXFarCards3
    {
        /// <summary>
        /// Same as GetCardInfo, with the card's bonus balance returned through bonusAmount.
        /// </summary>
        int GetCardInfo(string card, bool isTemplate, int cashDeskId, out bool isActive, out int discountNumber,
            out long amount, out long bonusAmount, ref string ownerName, ref int clientId);

        int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount, long bonusAmount, string transId);
    }
}
