/*
 * Bookings that reserve a target stock for one or more time spans, plus the span, tag and
 * time-stop types they use. A Booking owns its BookingSpan rows through a DetailsCollection, so
 * adding a span to Details or setting span.Booking keeps both sides linked, and Spans exposes that
 * same collection for mapping. Span lookups test each span's half-open [From, To) interval.
 * GetSumSpan merges overlapping ISpan intervals into one total duration. Tags added to a span are
 * rewrapped as BookingSpanTag and pointed back at that span.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.Bookings
{
    [MapField("BookingId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class Booking : Stock, IHasDetails<Booking, BookingSpan>
    {
        /// <summary>
        /// Object behind TargetId/TargetType; only the Target setter writes it, and it keeps the
        /// two mapped fields in step.
        /// </summary>
        private Stock target;

        public Booking()
        {
            // IsAcceptChanges is set first so EndMapping accepts changes after a load; the final
            // AcceptChanges clears the edits made while building the object, including the new
            // Details collection.
            IsAcceptChanges = true;
            Details = new DetailsCollection<Booking, BookingSpan>(this);

			AcceptChanges();
        }

        [Parameter(BookingScope.Club)]
        public abstract BookingScope Scope { get; set; }

        public abstract int TargetId { get; set; }

        [Parameter(StockName.Undefined)]
        [DbType(System.Data.DbType.Byte)]
        public abstract StockName TargetType { get; set; }

        [Parameter(false)]
        public abstract bool CanCross { get; set; }

        /// <summary>
        /// Created in the constructor; each span added here gets this booking as its owner.
        /// </summary>
        [NoInstance]
        public abstract DetailsCollection<Booking, BookingSpan> Details { get; protected set; }
        public static Booking CreateInstance()
        {
            return Stock.CreateInstance<Booking>();
        }

		[Relation(Destination = typeof(BookingSpan))]
		[Association(CanBeNull = true, ThisKey="Id", OtherKey = "Booking.Id")]
		public StockList<BookingSpan> Spans
		{
			// Returns the same Details collection, so spans read through this relation and through
			// Details are the same items.
			get { return Details; }
		}

		public BookingSpan GetSpan(DateTime time)
		{
			// Returns the first span, in list order, whose interval contains time, or null; when
			// spans overlap, the earlier one in the list wins.
			return Spans.FirstOrDefault(s => s.IsBooked(time));
		}

		public bool IsBooked(DateTime time)
		{
			return GetSpan(time) != null;
		}

        public Stock Target
        {
            get { return target; }
            // A null target resets the id to 0 and the type to Undefined; a TypableStockBase
            // supplies its own StockType, and any other stock gets the name registered for its
            // runtime type in MapDataDictionary.
            set
            {
                target = value;
                
                var name = StockName.Undefined;
                if (target == null)
                {
                    TargetId = 0;
                    TargetType = name;
                }
                else
                {
                    TargetId = target.Id;

                    if (target is TypableStockBase)
                    {
                        name = (target as TypableStockBase).StockType;
                    }
                    else
                    {
                        name = MapDataDictionary.GetStockName(target.GetType());
                    }
                    
                    TargetType = name;
                }
            }
        }

		/// <summary>
		/// Changes are accepted only when this booking is the mapping destination and
		/// IsAcceptChanges is true; the empty property name then tells bound views that every
		/// property may have changed.
		/// </summary>
		public override void EndMapping(InitContext initContext)
		{
            if (IsAcceptChanges && initContext.IsDestination)
            {
                AcceptChanges();
            }
            
            SetIsInMapping(false);

			if (initContext.IsDestination)
			{
				OnPropertyChanged("");
			}
		}
		
		
        /// <summary>
        /// Not mapped; clearing it before a load keeps the loaded values as pending changes.
        /// </summary>
        [MapIgnore]
		public bool IsAcceptChanges { get; set; }

        /// <summary>
        /// Возвращает имя сущности (бронирование) для аудита
        /// </summary>
        /// <returns>Возвращает имя сущности (бронирование) для аудита</returns>
        public override string GetAuditEntityName()
        {
            return Properties.Resources.Booking_GetAuditEntityName;
        }
    }

    [MapField("BookingId", "Booking.Id")]
    [MapField("BookingSpanId", "Id")]
    [MapField("ClientAccountStockId", "ClientAccountStock.Id")]
    [Identity(FieldName = "Id")]
    public abstract class BookingSpan : DetailStock<Booking, BookingSpan> , INamedEntity, ISpan
    {
        protected BookingSpan()
        {
            // The tag list is bound to this span so each tag added to it is pointed back here.
            Tags = new BookingTagList(this);
        }

        [MapField("SpanFrom")]
        public abstract DateTime From { get; set; }

        [MapField("SpanTo")]
        public abstract DateTime? To { get; set; }

		[MapField("SpanPaidTo")]
		public abstract DateTime? PaidTo { get; set; }

        [Association(CanBeNull = true, ThisKey = "ClientAccountStock.Id", OtherKey = "Id")]
        public abstract AccountStock ClientAccountStock { get; set; }

        [Nullable]
        public abstract decimal Amount { get; set; }

        [Parameter(BookingMode.Physical)]
		[MapIgnore]
        public abstract BookingMode BookingMode { get; set; }

		[NoInstance]
		[Relation(Destination = typeof (BookingSpanTag))]
		public abstract BookingTagList Tags { get; set; }

        [Relation]
        [Association(ThisKey = "Booking.Id", OtherKey = "Id", CanBeNull = false)]
        public Booking Booking
        {
            // Owner and Booking are the same link; assigning moves the span from one booking's
            // Details to the other's.
            get { return Owner; }
            set { Owner = value; }
        }

        public bool IsBooked(DateTime time)
        {
            // Half-open test: a span from 10:00 to 11:00 contains 10:00 and 10:59:59 but not
            // 11:00. Both ends and the probe time go through Truncate with 10,000,000 ticks (one
            // second), so all three are compared at the same granularity; a null To never ends the
            // span.
            time = time.Truncate(10000000); 
            return From.Truncate(10000000) <= time && (To.HasValue ? To.Value.Truncate(10000000) > time : true);
        }

        /// <summary>
        /// Получение суммарного количества дней, занимаемых бронями учитывая пересечения бронирования
        /// </summary>
        /// <param name="spans">Суммируемые бронирования</param>
        /// <param name="from"><see cref="DateTime"/> на дату, с которой считать пересечения</param>
        /// <param name="to"><see cref="DateTime"/> на дату, по которую считать пересечения</param>
        /// <returns>Количество дней</returns>
        public static TimeSpan GetSumSpan(IEnumerable<ISpan> spans, DateTime from, DateTime to)
        {
            TimeSpan result = new TimeSpan();

            // Avoids enumerating the sequence twice; an empty input returns a zero TimeSpan.
            ISpan[] spansArray = spans as ISpan[] ?? spans.ToArray();
            if (spansArray.Length == 0)
            {
                return result;
            }

            // Each span becomes a +1 event at its start and a -1 event at its end, with the start
            // raised to from and a missing or later end lowered to to. OrderBy is stable, so
            // events at equal times keep the order of the input spans.
            var list = spansArray.SelectMany(s => new[]
                    {
                        new { Time = s.From < from ? from : s.From, Increment = 1 },
                        new { Time = s.To == null || s.To > to ? to : s.To.Value, Increment = -1 }
                    })
                .OrderBy(s => s.Time).ToList();
            // Sweep: summ counts the spans open at each event. An interval starts when the count
            // first reaches 1 and is added when it drops back to 0, so overlaps count once.
            // Example with from 0 and to 10: spans 1–5 and 3–8 give events 1(+1), 3(+1), 5(-1),
            // 8(-1); first becomes 1, the count hits 0 at 8, and the result is 7, not 4+5=9.
            DateTime? first = null;

            int summ = 0;
            foreach (var item in list)
            {
                summ += item.Increment;

                if (summ == 1 && !first.HasValue)
                {
                    first = item.Time;
                    continue;
                }

                if (summ == 0 && first.HasValue)
                {
                    result += item.Time - first.Value;
                    first = null;
                    continue;
                }
            }

            return result;
        }

        #region INamedEntity Members

        [MapIgnore]
        public string Name
        {
            // Display text only, and the setter discards values. When To is set, a span longer
            // than one day shows its end date and a shorter one its duration. The paid-to text and
            // the amount are added only when PaidTo is set and To is null, and an open period is
            // marked at the end.
            get
            {
            	var sb = new StringBuilder();
            	sb.AppendFormat("С {0}", From);
            	if (To != null)
            	{
					var dt = To.Value - From;
					if (dt.TotalDays > 1)
					{
						sb.AppendFormat(" до {0:g}", To);
					}
					else
					{
						sb.AppendFormat(" длит-ть {0}", dt.GetUserFriendlyDurationValue());
					}
            	}
				if ((PaidTo != null) && (To == null && PaidTo != To))
				{
					var dt = PaidTo.Value - From;
					if (dt.TotalDays > 1)
					{
						sb.AppendFormat(" оплачено до {0:g}", PaidTo.Value);
					}
					else
					{
						sb.AppendFormat(" оплачено {0}", dt.GetUserFriendlyDurationValue());
					}
					if(Amount != 0m)
					{
						sb.AppendFormat(", {0:c2}", Amount);
					}
				}
				if(To == null)
				{
					sb.Append(" (период открыт)");
				}
            	return sb.ToString();
			}
            set { }
        }

        #endregion
    }

    [MapField("BookingSpanId", "BookingSpan.Id")]
    [MapField("TagId", "Tag.Id")]
    public class BookingSpanTag : AccountTagDataObject
    {
        public BookingSpanTag()
        {
			// Starts with a new span so the reference is not null; BookingTagList replaces it with
			// the owning span when the tag is added.
			BookingSpan = DetailStock<Booking, BookingSpan>.CreateInstance();
        }

        public BookingSpanTag(IAccountTag accountTag) : base(accountTag)
        {
			BookingSpan = DetailStock<Booking, BookingSpan>.CreateInstance();
        }

        [Association(ThisKey = "BookingSpan.Id", OtherKey = "Id")]
        public BookingSpan BookingSpan { get; set; }
    }

	public class BookingTagList : EditableList<BookingSpanTag>
	{
		public BookingTagList(BookingSpan booking)
		{
			_booking = booking;
		}

		public override int Add(object value)
		{
			// Any AccountTagDataObject, including a BookingSpanTag, is copied into a new
			// BookingSpanTag, so the list holds that new object rather than the one passed in.
			if (value is AccountTagDataObject)
			{
				value = new BookingSpanTag((value as AccountTagDataObject));
			}

			return base.Add(value);
		}

		protected override void OnAdd(object value)
		{
			((BookingSpanTag) value).BookingSpan = _booking;

			// Each tag is pointed at the span that owns this list before the base class stores it.
			base.OnAdd(value);
		}

		#region Fields: Private

		private BookingSpan _booking;

		#endregion
	}

    /// <summary>
    /// Представляет информацию о интервале действия Remote Time Stop (супер абонемента)
    /// </summary>
    public class SuperAccountTimeStop : ISpan
    {
        public SuperAccountTimeStop()
        {
            // Scope defaults to Club, matching the Booking default.
            Scope = BookingScope.Club;
        }

        [Identity]
        [PrimaryKey]
        public int SuperAccountTimeStopId { get; set; }        
        public int SuperAccountId { get; set; }
        public int? CategoryId { get; set; }
        public DateTime From { get; set; }
        public DateTime? To { get; set; }        
        public BookingScope Scope { get; set; }
        public StockName TargetType { get; set; }
        public int? FromReaderId { get; set; }
        public int? ToReaderId { get; set; }
    }
}
