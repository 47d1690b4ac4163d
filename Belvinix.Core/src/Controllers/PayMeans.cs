namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Средства оплаты прохода в порядке сервисной процедуры (GlobalConfiguration.ServiceProcedure).
    /// </summary>
    public enum PayMeans : uint
    {
        /// <summary>
        /// Абонемент
        /// </summary>
        Abonement,
        /// <summary>
        /// Билет
        /// </summary>
        CountTicket,
        /// <summary>
        /// Деньги
        /// </summary>
        Money,
        /// <summary>
        /// Без оплаты: проход запрещён
        /// </summary>
        NoPayment
    }
}
