/*
 * Records each cash-register event as an audit entry. The entry's text comes from a resource
 * format string filled with the register number, the shift and the event details. Each method
 * builds its message on its own and no state is kept, so calls can come in any order.
 * PosSessionStart writes nothing.
 */
using System;

using AAASecurity.Audit;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Pos;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Properties;
using Belvinix.Core.Controllers;


namespace Belvinix.Core.SkiKassir
{
    /// <summary>
    /// Класс логирования действий кассира для управлениями отделом касс.
    /// Зачем нужно логировать?
    /// Первая особенность для анализа отслеживания и звязка параметры: (какой пользователь, какое время и какое действие)
    /// Вторая. Выявит если кассир мошенник
    /// </summary>
    public class CashControlLog : ICashControl
    {
        #region ICashControl Members

        public void PosSessionStart(int cassa)
        {
        }

        public void PosSessionEnd(int cassa)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosSessionEnd, cassa)));
        }

        public void PosCashierRegistration(int cassa,string user)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosCashierRegistration, cassa, user)));
        }

        public void PosNewReceiptSell(int cassa, int smena, int numberCheck)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosNewReceiptSell, cassa, smena,
                                                         numberCheck)));
        }

        public void PosNewReceiptReturn(int cassa, int smena, int numberCheck)
        {
            Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosNewReceiptReturn, cassa, smena, numberCheck)));
        }

        /// <summary>
        /// Non-negative sums, zero included, use the first template. Negative sums use the second
        /// template with the sign removed, so -500 is logged as 500. A zero inclusion is logged
        /// here, although the UDP sender skips it.
        /// </summary>
        public void PosNewReceiptInclusion(int cassa, int smena, decimal summ)
        {
            if (summ >= 0)
                Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosNewReceiptInclusion, cassa, smena, summ)));
            else
                Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosNewReceiptInclusion_, cassa, smena, Math.Abs(summ))));
        }

        /// <summary>
        /// Item text and price are read from goods, so goods must not be null.
        /// </summary>
        public void PosPositionAdd(int cassa, int smena, int numberCheck, GoodsEntryEx goods)
        {
            Audit.AddEvent(new Audit.Event(String.Format(
                Resources.CashControlLog_PosPositionAdd,cassa,smena,
                numberCheck,goods.Text,goods.Price)));
        }

        public void PosPositionCancel(int cassa, int smena, int numberCheck, GoodsEntryEx goods)
        {
			Audit.AddEvent(new Audit.Event(String.Format(
                Resources.CashControlLog_PosPositionCancel,cassa,smena,
                numberCheck,goods.Text,goods.Price)));
        }

        /// <summary>
        /// A null card selects the template without a card code. Otherwise the card's Code is
        /// passed as a third argument.
        /// </summary>
        public void PosDiscountForReceipt(int cassa, int smena, int numberCheck, Card c)
        {
            if (c == null)
            {
                Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosDiscountForReceipt, cassa, smena)));
            }
            else
            {
                Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosDiscountForReceipt_, cassa, smena, c.Code)));
            }
        }

        public void PosReceiptCancel(int cassa, int smena, int numberCheck)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosReceiptCancel,cassa,smena,numberCheck)));
        }

        /// <summary>
        /// All five amounts follow the receipt number in the order cash, fromaccount, nocash,
        /// bonus, dopcurrence, and the template's placeholders must use that order.
        /// </summary>
        public void PosPayment(int cassa, int smena, int numberCheck, decimal cash, decimal fromaccount, 
            decimal nocash, decimal bonus, decimal dopcurrence)
        {
            Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosPayment, cassa, smena, numberCheck,
                cash, fromaccount, nocash, bonus, dopcurrence)));
        }

        public void PosReceiptClose(int cassa, int smena, int numberCheck)
        {
            Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosReceiptClose, cassa, smena, numberCheck)));
        }

        public void PosXReport(int cassa, int smena)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosXReport, cassa, smena)));
        }

        public void PosZReport(int cassa, int smena)
        {
			Audit.AddEvent(new Audit.Event(String.Format(Resources.CashControlLog_PosZReport, cassa, smena)));
        }

        /// <summary>
        /// Unlike the other events, errors are logged as operation events of high importance.
        /// numberCheck is not passed to the template.
        /// </summary>
        public void PosOperationError(int cassa, int smena, int numberCheck,string error)
        {
            Audit.AddEvent(new Audit.Event(Audit.Event.Type.Operation, Audit.Event.Importance.High, string.Format(Resources.CashControlLog_PosOperationError, cassa, smena, error)));
        }
        
        #endregion
    }
}
