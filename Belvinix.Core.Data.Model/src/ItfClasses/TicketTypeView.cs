/*
 * Binds the ticket type kept in a LookupInterface entry, typed as CountTicketType. A folder or a
 * different stock reads as null, and only an existing CountTicketType can be replaced.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для вида квитанции
    /// </summary>
    public class TicketTypeView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// Non-LookupInterface values are rejected by the cast with InvalidCastException.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public CountTicketType TicketType
        {
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is CountTicketType ? (CountTicketType)_lookupInterface.Stock : null; }
            set
            {
                // A folder, or an entry with another stock, causes InvalidOperationException
                // instead of a write.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is CountTicketType)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
