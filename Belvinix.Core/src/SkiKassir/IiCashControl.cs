/*
 * Forwards every ICashControl call to each control added through Add, in the order they were
 * added, with the arguments unchanged. When no control has been added, every call does nothing. An
 * exception thrown by one control stops List.ForEach, so the controls after it are not told about
 * that event.
 */
namespace Belvinix.Core.SkiKassir
{
    public class IiCashControl : ICashControl
    {
        /// <summary>
        /// Created empty in the constructor and only appended to; nothing is ever removed. The same
        /// control can be added twice and is then called twice.
        /// </summary>
        private System.Collections.Generic.List<ICashControl> _controls;

        public IiCashControl()
        {
            this._controls = new System.Collections.Generic.List<ICashControl>();
        }

        /// <summary>
        /// A null control is stored too, and every later forwarded call then throws
        /// NullReferenceException when ForEach reaches it.
        /// </summary>
        public void Add(ICashControl control)
        {
            this._controls.Add(control);
        }

        public void PosSessionStart(int cassa)
        {
            // Each method below follows this same pattern; adding a method to ICashControl
            // requires a matching forwarding method here.
            this._controls.ForEach((c =>
            {
                c.PosSessionStart(cassa);
            }));
        }

        public void PosSessionEnd(int cassa)
        {
            this._controls.ForEach((c =>
            {
                c.PosSessionEnd(cassa);
            }));
        }

        public void PosCashierRegistration(int cassa, string user)
        {
            this._controls.ForEach((c =>
            {
                c.PosCashierRegistration(cassa, user);
            }));
        }

        public void PosNewReceiptSell(int cassa, int smena, int numberCheck)
        {
            this._controls.ForEach((c =>
            {
                c.PosNewReceiptSell(cassa, smena, numberCheck);
            }));
        }

        public void PosNewReceiptReturn(int cassa, int smena, int numberCheck)
        {
            this._controls.ForEach((c =>
            {
                c.PosNewReceiptReturn(cassa, smena, numberCheck);
            }));
        }

        public void PosNewReceiptInclusion(int cassa, int smena, decimal summ)
        {
            this._controls.ForEach((c =>
            {
                c.PosNewReceiptInclusion(cassa, smena, summ);
            }));
        }

        /// <summary>
        /// The goods object is the same reference for every control, so a change one control makes
        /// to it is seen by the controls after it.
        /// </summary>
        public void PosPositionAdd(int cassa, int smena, int numberCheck, Data.Access.GoodsEntryEx goods)
        {
            this._controls.ForEach((c =>
            {
                c.PosPositionAdd(cassa, smena, numberCheck, goods);
            }));
        }

        public void PosPositionCancel(int cassa, int smena, int numberCheck, Data.Access.GoodsEntryEx goods)
        {
            this._controls.ForEach((c =>
            {
                c.PosPositionCancel(cassa, smena, numberCheck, goods);
            }));
        }

        public void PosDiscountForReceipt(int cassa, int smena, int numberCheck, Data.Model.Base.Card card)
        {
            this._controls.ForEach((c =>
            {
                c.PosDiscountForReceipt(cassa, smena, numberCheck, card);
            }));
        }

        public void PosReceiptCancel(int cassa, int smena, int numberCheck)
        {
            this._controls.ForEach((c =>
            {
                c.PosReceiptCancel(cassa, smena, numberCheck);
            }));
        }

        /// <summary>
        /// All five payment amounts are passed through as given, with no totals or checks done
        /// here.
        /// </summary>
        public void PosPayment(int cassa, int smena, int numberCheck, decimal cash, decimal fromaccount, decimal nocash, decimal bonus, decimal dopcurrency)
        {
            this._controls.ForEach((c =>
            {
                c.PosPayment(cassa, smena, numberCheck, cash, fromaccount, nocash, bonus, dopcurrency);
            }));
        }

        public void PosReceiptClose(int cassa, int smena, int numberCheck)
        {
            this._controls.ForEach((c =>
            {
                c.PosReceiptClose(cassa, smena, numberCheck);
            }));
        }

        public void PosXReport(int cassa, int smena)
        {
            this._controls.ForEach((c =>
            {
                c.PosXReport(cassa, smena);
            }));
        }

        /// <summary>
        /// Like the X report above, this runs each control's handler in turn and returns nothing.
        /// </summary>
        public void PosZReport(int cassa, int smena)
        {
            this._controls.ForEach((c =>
            {
                c.PosZReport(cassa, smena);
            }));
        }

        /// <summary>
        /// The error text reaches every control; a failure inside one control's handler is not
        /// caught here.
        /// </summary>
        public void PosOperationError(int cassa, int smena, int numberCheck, string error)
        {
            this._controls.ForEach((c =>
            {
                c.PosOperationError(cassa, smena, numberCheck, error);
            }));
        }
    }
}
