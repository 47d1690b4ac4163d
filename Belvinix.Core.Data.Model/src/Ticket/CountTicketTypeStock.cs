/*
 * Stock of one count ticket type. Its name, tag and time pattern all come from the CountTicketType
 * stored as its category, and their setters discard values.
 */
using System;
using System.Diagnostics;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.Ticket
{
    [Serializable]
    [DebuggerDisplay(@"Id={Id} CountTicketTypeStock={TicketType.Name} Amount={Amount}")]
    public abstract class CountTicketTypeStock : AccountStock, IAccountTag, ITag, ITimePattern
	{
		/// <summary>
		/// Attaches a blank category and accepts it as the baseline, so TicketType is not null on a
		/// new instance.
		/// </summary>
		public CountTicketTypeStock()
		{
			TicketType = TypeAccessor<CountTicketType>.CreateInstance();
			AcceptChanges();
		}

		[MapIgnore]
		public CountTicketType TicketType
		{
			get { return (CountTicketType) StockCategory; }
			set { StockCategory = value; }
		}

		[MapIgnore]
		public bool LessThanTimes
		{
			// True while Amount is below the type's MaxTimes, for example 4 against 5.
			get { return Amount < TicketType.MaxTimes; }
		}

        [MapIgnore]
        public override string Name
        {
            // Falls back to the DisplayError resource text when no category is set.
            get { return (TicketType != null ? TicketType.Name : Properties.Resources.DisplayError); }
            set {}
        }

        public Tag Tag
        {
            get { return TicketType.Tag; }
            set {} 
        }

		TimePattern ITimePattern.TimePattern
		{
			get { return TicketType.TimePattern; }
			set {}
		}
	}
}
