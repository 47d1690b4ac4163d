using System;
using System.Runtime.InteropServices;
using BLToolkit.Data;
using BLToolkit.Reflection;

namespace Belvinix.CashDesk.External
{
    /// <summary>
    /// A stub with fixed answers that touches no data except registering the connection string. It
    /// does not implement IAXFarCards3.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7CCD93EE-EFA2-498f-8899-AAD2E7710103")]
    public class AXFarCardsTest : IAXFarCards, IAXFarCards2
    {
        #region Implementation of IAXFarCards

        /// <summary>
        /// инициализация параметров работы
        /// </summary>
        /// <param name="connectionString">строка соединения с БД</param>
        public void InitDbConnection(string connectionString)
        {
            // Only registers the connection string, so no dashboard or time service is set up.
            DbManager.AddConnectionString(connectionString);
        }

        /// <summary>
        /// получение информации по картам
        /// </summary>
        /// <param name="card">номер карты</param>
        /// <param name="isActive">карта активна</param>
        /// <param name="discountNumber">номер скидки</param>
        /// <param name="amount">деньги на карте</param>
        /// <param name="ownerName">владелец карты</param>
        /// <param name="clientId">электронный ключ клиента</param>
        /// <param name="isTemplate">шаблон (не привязанная к клиенту карта)</param>
        /// <param name="cashdeskId">код кассы</param>
        /// <returns>результат выполнения:<c>верно</c> - нормально, <c>ложно</c> - карта не найдена</returns>
        public int GetCardInfo(string card, bool isTemplate, int cashdeskId, out bool isActive, out int discountNumber, out long amount, ref string ownerName,
                               ref int clientId)
        {
            // Fixed answers let callers test against a card that always looks active and funded.
            ownerName = "Типа имя, все дела";
            isActive = true;
            discountNumber = 0;
            // Equals 10000.00 under the interface's hundredths convention.
            amount = 1000000;
            clientId = 101101;
            // Always returns 0, the OK code, whatever card or desk is passed.
            return 0;
        }

        /// <summary>
        /// Nothing in the stub uses this nested type.
        /// </summary>
        public abstract class TestClass : BLToolkit.EditableObjects.EditableObject
        {
            public abstract int Id { get; set; }
        }

        /// <summary>
        /// проведение платежа по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount)
        {
            // Posts nothing and always reports success.
            return 0;
        }

        /// <summary>
        /// проведение возврата по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount)
        {
            // Posts nothing and always reports success.
            return 0;
        }

        /// <summary>
        /// получение количества карт по шаблону
        /// </summary>
        /// <param name="card">код карты</param>
        /// <param name="isTemplate">признак шаблона</param>
        /// <returns>количество</returns>
        public int GetCardCount(string card, bool isTemplate)
        {
            // Always reports exactly one card, whatever code is passed.
            return 1;
        }

        /// <summary>
        /// освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
        }

        #region Implementation of IAXFarCards2

        /// <summary>
        /// проведение платежа по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <param name="transId">уникальный код транзакции</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Sell(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId)
        {
            // Ignores transId, so the stub does no duplicate detection.
            return 0;
        }

        /// <summary>
        /// проведение возврата по карте
        /// </summary>
        /// <param name="card">карта</param>
        /// <param name="clientId">электронный ключ</param>
        /// <param name="isTemplate">шаблон</param>
        /// <param name="cashDeskId">номер кассы</param>
        /// <param name="amount">сумма списания</param>
        /// <param name="transId">код оригинальной транзакции</param>
        /// <returns>результат выполнения: <c>верно</c> - нормально, <c>ложно</c> - ошибка</returns>
        public int Return(string card, int clientId, bool isTemplate, int cashDeskId, long amount, string transId)
        {
            // Ignores transId and posts no refund.
            return 0;
        }

        #endregion

        #endregion
    }
}
