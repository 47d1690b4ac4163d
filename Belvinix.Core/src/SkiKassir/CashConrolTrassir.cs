/*
 * Reports cash-register events by sending each one as a small XML document over UDP to a
 * configured host and port. Every ICashControl method first calls NewTransaction to reset the
 * shared message fields, then fills in only the fields its event needs, then calls Send. Send
 * writes only the fields that differ from their sentinel defaults. Send() draws a new operation
 * id, and Send(true) reuses the last one, so the events that follow an opened receipt share that
 * receipt's id. PosCashierRegistration supplies the cashier name used by later events, and the
 * receipt-opening methods reset the item position counter.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Globalization;
using System.Net.NetworkInformation;

using Belvinix.Core.Data.Access;
using Belvinix.Core.Properties;
using Belvinix.Core.Composite;

namespace Belvinix.Core.SkiKassir
{
    /// <summary>
    /// отправляет транзакции v1
    /// </summary>
    public class CashConrolTrassir : ICashControl
    {
        /// <summary>
        /// Sentinel values that mean "not set". Send compares each message field with its default
        /// and leaves the element out when they are equal, so a real value equal to a sentinel is
        /// never sent: a price of -1 or an empty name, for example.
        /// </summary>
        private decimal WeightDefault = -1;
        private string EventTypeDefault = string.Empty;
        private string CashierDefault = string.Empty;
        private int PositionDefault = -1;
        private decimal QuantityDefault = -1;
        private string CodeDefault = string.Empty;
        private string NameDefault = string.Empty;
        private decimal PriceDefault = -1;

        /// <summary>
        /// These fields hold the message being built and are shared by all methods. NewTransaction
        /// must run before each event is filled in, or values from the previous event would carry
        /// over into it.
        /// </summary>
        string EventType;
        string Cashier;
        DateTime DateTime;
        int Position;
        decimal Weight;
        decimal Quantity;
        string Code;
        string Name;
        decimal Price;

        UdpClient udpClient;
        IPAddress IpAddress;
        int Port;

        private int _cassa;
        private String _user;

        public CashConrolTrassir(string ipaddress, int port)
        {
            IpAddress = new IPAddress(new byte[] { 127, 0, 0, 1 });
            try
            {
                IpAddress = IPAddress.Parse(ipaddress);
            }
            catch (Exception)
            {

            }
            Port = port;
        }

        private void NewTransaction()
        {
	        //"установить initial_state"          
            EventType = EventTypeDefault;
            Cashier = CashierDefault;
            DateTime = Common.Misc.Extensions.System.DateTimeExtensions.Now;
            Position = PositionDefault;
            Weight = WeightDefault;
            Quantity = QuantityDefault;
            Code = CodeDefault;
            Name = NameDefault;
            Price = PriceDefault;
        }

        /// <summary>
        /// Zero-based item counter within the current receipt. The receipt-opening methods reset it
        /// and PosPositionAdd increments it.
        /// </summary>
        int position;
        /// <summary>
        /// Operation id of the current receipt. Only Send(false) replaces it.
        /// </summary>
        Guid guid;

        private void Send()
        {
            Send(false);
 
        }
        /// <summary>
        /// Binds a new UDP client to the fixed local port 12000 for each message. The finally block
        /// closes it so that the next Send can bind that port again, even when building or sending
        /// fails.
        /// </summary>
        private void Send(bool old)
        {
	        //Открыть сокет
            udpClient = new UdpClient(12000);
            try
            {
            //"установить ip (по умолчанию)"
            try
            {
                // Connection errors are swallowed here, and the send below still runs on this
                // client.
                udpClient.Connect(IpAddress, Port);
            }
            catch (Exception)
            {
                
            }

            // old=false starts a new operation id. old=true keeps the previous one so the event is
            // grouped with the events before it.
            if(!old)
                guid = Guid.NewGuid();

            //загружаем параметры из модуля в строковые переменные
            //выгружаем полученные параметры в сокет 	
            StringBuilder transaction = new StringBuilder();

            transaction.AppendLine("<?xml version=\"1.0\" encoding=\"cp1251\"?>");
            transaction.AppendLine("<transaction>");
            transaction.AppendLine("<operation_id>" + guid.ToString() + "</operation_id>"); 
            
            // Each optional element is written only when its field differs from the sentinel.
            // Cashier, code and name go through SecurityElement.Escape, so characters such as <
            // and & become entities. Event types are fixed literals.
            if (EventType != EventTypeDefault)
                transaction.AppendLine("<event_type>" + EventType + "</event_type>");            
            if (Cashier != CashierDefault)
                transaction.AppendLine("<cashier>" + System.Security.SecurityElement.Escape(Cashier) + "</cashier >");            
            if (Quantity != QuantityDefault)
                transaction.AppendLine("<quantity>" + Quantity.ToString() + "</quantity>");       
            if (Weight != WeightDefault)
                transaction.AppendLine("<weight>" + Weight.ToString() + "</weight>");
            if (Code != CodeDefault)
                transaction.AppendLine("<code>" + System.Security.SecurityElement.Escape(Code) + "</code>");
            if (Name != NameDefault)
                transaction.AppendLine("<name>" + System.Security.SecurityElement.Escape(Name) + "</name>");
            // Price always has two decimals and a dot, whatever the machine culture: 12.5 becomes
            // 12.50.
            if (Price != PriceDefault)
                transaction.AppendLine("<price>" + Price.ToString("0.00",CultureInfo.InvariantCulture) + "</price>");
            if (Position != PositionDefault)
                transaction.AppendLine("<position>" + Position.ToString() + "</position>");

            // The date is written month/day/year, with a two-digit month and day and a four-digit
            // year. The closing tag sits inside the last format string, which yields the same
            // text.
            transaction.AppendLine("<date>" + string.Format("{0:MM}", DateTime) + "/" + string.Format("{0:dd}", DateTime) + "/" + string.Format("{0:yyyy}" +
                "</date>", DateTime));

            transaction.AppendLine("<time>" + string.Format("{0:HH:mm:ss}", DateTime) + "</time>");

            transaction.AppendLine("</transaction>");

            // The text is turned into UTF-16 bytes and then converted to code page 1251, matching
            // the encoding declared in the XML header. Characters that 1251 lacks are replaced by
            // the encoding's fallback character.
            Byte[] senddata = System.Text.Encoding.Unicode.GetBytes(transaction.ToString());
            Byte[] senddata2 = System.Text.Encoding.Convert(System.Text.Encoding.Unicode,
                System.Text.Encoding.GetEncoding(1251), senddata); 
            udpClient.Send(senddata2, senddata2.Length);
            }
            finally
            {
                udpClient.Close();
            }

        }

        #region ICashControl Members

        public void PosSessionStart(int cassa)
        {
            _cassa = cassa;
            NewTransaction();
            EventType = "pos_work_session_start";
            Send();
        }

        public void PosSessionEnd(int cassa)
        {
            NewTransaction();
            EventType = "pos_work_session_end";
            Send();
        }

        /// <summary>
        /// Stores the name that later events copy into their cashier element. Until this runs,
        /// _user is null, which differs from the empty default, so those events still write a
        /// cashier element, but an empty one.
        /// </summary>
        public void PosCashierRegistration(int cassa,string user)
        {
            _user = user;
            NewTransaction();
            EventType = "pos_cashier_registration";
            Cashier = _user;
            Send();
        }

        /// <summary>
        /// Sends the sell event under a new operation id. It then sends the receipt number, in the
        /// name element, under the same id, and restarts item positions at 0.
        /// </summary>
        public void PosNewReceiptSell(int cassa, int smena, int numberCheck)
        {
            NewTransaction();
            Cashier = _user;
            EventType = "pos_new_receipt_sell";
            Send();

            NewTransaction();
            EventType = "pos_receipt_number";
            Name = numberCheck.ToString();
            Send(true);

            position = 0;
        }
        public void PosNewReceiptReturn(int cassa, int smena, int numberCheck)
        {

            NewTransaction();
            Cashier = _user;
            EventType = "pos_new_receipt_return";
            Send();

            position = 0;

        }

        /// <summary>
        /// Only a positive sum is sent. Zero or a negative amount produces no message.
        /// </summary>
        public void PosNewReceiptInclusion(int cassa, int smena, decimal summ)
        {
            if (summ > 0)
            {
                NewTransaction();
                Cashier = _user;
                EventType = "pos_new_receipt_inclusion";
                Price = summ;
                Send();
            }
        }

        /// <summary>
        /// Each item is sent with quantity 1 and the next position: the first item after a receipt
        /// opens gets 0, the next gets 1. The code element appears only when the goods has a card.
        /// </summary>
        public void PosPositionAdd(int cassa, int smena, int numberCheck,
            GoodsEntryEx goods)
        {
            NewTransaction();
            Cashier = _user;
            EventType = "pos_position_add";
            Quantity = 1;
            if(goods.Card!=null)
                Code = goods.CardCode ;
            Name = goods.Text;
            Price = goods.Price;
            Position=position++ ;
            
            Send(true);
        }

        public void PosPositionCancel(int cassa, int smena, int numberCheck, GoodsEntryEx goods)
        {
            NewTransaction();
            Cashier = _user;
            EventType = "pos_position_cancel";
            Name = goods.Text;
            
            Send(true);
        }

        public void PosDiscountForReceipt(int cassa, int smena, int numberCheck, Belvinix.Core.Data.Model.Base.Card card)
        {
            NewTransaction();
            EventType = "pos_applying_discount_for_receipt";
            Send(true);
        }

        

        public void PosReceiptCancel(int cassa, int smena, int numberCheck)
        {
            NewTransaction();
            EventType = "pos_receipt_cancel";
            Send(true);
            
        }

        /// <summary>
        /// Sends the receipt total, then separate cash and card messages for positive cash and
        /// noncash amounts. For example, cash 100, nocash 50, dopcurrence 20 and the others 0 give
        /// a final result of 170, a cash message of 100 and a card message of 70. Fromaccount and
        /// bonus appear only in the total.
        /// </summary>
        public void PosPayment(int cassa, int smena, int numberCheck, decimal cash, decimal fromaccount, decimal nocash, decimal bonus, decimal dopcurrence)
        {
            NewTransaction();
            EventType = "pos_final_result";
            Price = cash + fromaccount + nocash + bonus + dopcurrence;
            Send(true);
            if (cash > 0)
            {
                NewTransaction();
                EventType = "pos_cash_payment";
                Price = cash;
                Send(true);
            }

            if (nocash > 0)
            {
                NewTransaction();
                EventType = "pos_credit_card_payment";
                Price = nocash + dopcurrence;
                Send(true);            
            }
        }

        public void PosReceiptClose(int cassa, int smena, int numberCheck)
        {
            NewTransaction();
            EventType = "pos_receipt_close";
            Send(true);

        }

        public void PosXReport(int cassa, int smena)
        {
            NewTransaction();
            EventType = "pos_x_report";
            Send();
        }

        public void PosZReport(int cassa, int smena)
        {
            NewTransaction();
            EventType = "pos_z_report";
            Send();
        }

        /// <summary>
        /// The error text is sent in the name element, under the current receipt's operation id.
        /// </summary>
        public void PosOperationError(int cassa, int smena, int numberCheck,string error)
        {
            NewTransaction();
            EventType = "pos_operation_error";
            Name = error;
            Send(true);
        }

        #endregion
    }
}
