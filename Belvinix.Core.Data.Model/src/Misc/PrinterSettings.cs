using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using BLToolkit.TypeBuilder;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// XmlIncludeAbstract lets the XML serializer handle the BarcodeSettings subtype held in
    /// Barcode.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlIncludeAbstract(typeof(BarcodeSettings))]
    public abstract class PrinterSettings : EditableObject<PrinterSettings>
    {
        /// <summary>
        /// Parameter attributes give the defaults applied when BLToolkit builds an instance.
        /// </summary>
        [Parameter(PrintType.Prim)]
        public abstract PrintType Type { get; set; }

        [Parameter(EtiketType.Zebra)]
        public abstract EtiketType TicketType { get; set; }

        /// <summary>
        /// Line width in characters; 20 by default.
        /// </summary>
        [Parameter(20)]
        public abstract int PrinterStringLength { get; set; }

        [Parameter(1)]
        public abstract int PrinterComPort { get; set; }

        [Parameter(9600)]
        public abstract int PrinterBaudRate { get; set; }

        [Parameter(false)]
        public abstract bool ZebraPrintPack { get; set; }

        [Parameter(true)]
        public abstract bool IsPresenter { get; set; }

        [Parameter(5)]
        public abstract byte PresentPoints { get; set; }

        public List<string> Formats { get; set; }

        public abstract BarcodeSettings Barcode { get; set; }

        /// <summary>
        /// Автоматическое закрытие смены в ХО после окончания рабочего дня
        /// </summary>
        [Parameter(true)]
        public abstract bool ShiftAutoClose { get; set; }

        /// <summary>
        /// Печать по старому способу на принтерах Вихрь без хардварного ограничения на длину 40 символов
        /// </summary>
        [Parameter(false)]
        public abstract bool OldPrim { get; set; }

        /// <summary>
        /// Перекодировка DOS
        /// </summary>
        [Parameter(false)]
        public abstract bool DosConvert { get; set; }

        /// <summary>
        /// Печать ставки НДС в чеках
        /// </summary>
        [Parameter(false)]
        public abstract bool PrintNDS { get; set; }

        /// <summary>
        /// Таймаут печати, секунды 
        /// </summary>
        [Parameter(10)]
        public abstract int PrinterTimeout { get; set; }

        /// <summary>
        /// Таймаут записи в порт, миллисекунды 
        /// </summary>
        [Parameter(1000)]
        public abstract int PrinterTimeoutWrite { get; set; }

        /// <summary>
        /// Управление потоком , hardware-1, none-0
        /// </summary>
        [Parameter(0)]
        public abstract int Handshake { get; set; }

        /// <summary>
        /// Пропустить первую строку предварительного чека
        /// </summary>
        [Parameter(false)]
        public abstract bool PrintPreDoc { get; set; }

        [Parameter(false)]
        public abstract bool PrintBarCod { get; set; }

        /// <summary>
        /// IpAddress and IpPort go with this connection type; the port defaults to 0 and the
        /// address has no default.
        /// </summary>
        [Parameter(Belvinix.Core.Data.Model.Misc.ConnectType.None)]
        public abstract Belvinix.Core.Data.Model.Misc.ConnectType ConnectType { get; set; }

        public abstract string IpAddress { get; set; }

        [Parameter(0)]
        public abstract int IpPort { get; set; }

        [Parameter(false)]
        public abstract bool DtrEnable { get; set; }

        [Parameter(false)]
        public abstract bool RtsEnable { get; set; }

        public abstract string VID { get; set; }
        public abstract string PID { get; set; } 
    }
}
