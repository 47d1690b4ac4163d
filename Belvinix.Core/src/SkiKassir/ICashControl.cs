namespace Belvinix.Core.SkiKassir
{
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Hooks reporting cash-desk events. Every method takes the register number cassa.
    /// Receipt-level methods add the shift smena and the receipt number numberCheck, and these
    /// three values tie the start, position, payment, close and cancel calls of one receipt
    /// together. PosNewReceiptInclusion takes a sum instead of a receipt number. PosPayment reports
    /// each means of payment as a separate amount. For a 1000 receipt paid 300 in cash and 700 from
    /// the account, cash is 300, fromaccount is 700 and the rest are 0. PosXReport and PosZReport
    /// take only register and shift. PosOperationError carries free error text with the same
    /// receipt keys. PosSessionStart, PosSessionEnd and PosCashierRegistration take only the
    /// register, plus a user name for registration.
    /// </summary>
    public interface ICashControl
    {
        /// <summary>
        /// Смене открыта
        /// </summary>
        /// <param name="cassa">Касса</param>
        void PosSessionStart(int cassa);

        /// <summary>
        /// Смена закрыта
        /// </summary>
        /// <param name="cassa">Касса</param>
        void PosSessionEnd(int cassa);

        /// <summary>
        /// Информация об операторе
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="user">Имя пользователя</param>
        void PosCashierRegistration(int cassa, string user);

        /// <summary>
        /// Начало оформления документа Продажа
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        void PosNewReceiptSell(int cassa, int smena, int numberCheck);

        /// <summary>
        /// Начало оформления документа Возврат
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        void PosNewReceiptReturn(int cassa, int smena, int numberCheck);

        /// <summary>
        /// Начать добавлении начисления на карту
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="summ">Сумма начисления</param>
        void PosNewReceiptInclusion(int cassa, int smena, decimal summ);

        /// <summary>
        /// Положение добавлено 
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        /// <param name="goods">Добавл. Позиция</param>
        void PosPositionAdd(int cassa, int smena, int numberCheck, GoodsEntryEx goods);

        /// <summary>
        /// Положение отменено
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        /// <param name="goods">Отм. Позиция</param>
        void PosPositionCancel(int cassa, int smena, int numberCheck, GoodsEntryEx goods);

        /// <summary>
        /// Скидка начислена чеку?
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        /// <param name="c">Карта</param>
        void PosDiscountForReceipt(int cassa, int smena, int numberCheck, Card c);

        /// <summary>
        /// Чек отменён
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        void PosReceiptCancel(int cassa, int smena, int numberCheck);

        /// <summary>
        /// Отправка суммы за тариф
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        /// <param name="cash">Наличные</param>
        /// <param name="fromaccount">Со счёта</param>
        /// <param name="nocash">Безналичные</param>
        /// <param name="bonus">Бонусы</param>
        /// <param name="dopcurrency">Дополнительная валюта</param>
        void PosPayment(int cassa, int smena, int numberCheck, decimal cash, decimal fromaccount, decimal nocash, decimal bonus, decimal dopcurrency);

        /// <summary>
        /// Чек закрыт
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        /// <param name="numberCheck">Номер чека</param>
        void PosReceiptClose(int cassa, int smena, int numberCheck);

        /// <summary>
        /// Запрос Х отчёта
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        void PosXReport(int cassa, int smena);

        /// <summary>
        /// Запрос Z отчёта
        /// </summary>
        /// <param name="cassa">Касса</param>
        /// <param name="smena">Смена</param>
        void PosZReport(int cassa, int smena);

        /// <summary>
        /// Ошибка операции
        /// </summary>
        void PosOperationError(int cassa, int smena, int numberCheck, string error);
    }
}
