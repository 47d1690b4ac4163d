/*
 * Holds extra reader settings that Reader persists as serialized XML and partly exposes through
 * its own pass-through properties. Equals, GetHashCode and ToString all cover the same nine
 * settings. DenyWithStoredPledge, UseForTimeStops and TimeStopScope are not compared, so two
 * instances that differ only in those fields count as equal.
 */
namespace Belvinix.Core.Data.Model.Hardware
{
	using System.Xml.Serialization;
	using BLToolkit.Common;
	using BLToolkit.EditableObjects;
	using BLToolkit.TypeBuilder;

	/// <summary>
	/// Marks the type as anonymous for XML serialization, so the schema gives it no type name of
	/// its own.
	/// </summary>
	[XmlType(AnonymousType = true)]
	public abstract class ReaderExtendedData : EditableObject<ReaderExtendedData>
	{
		public abstract bool StuffOnly { get; set; }
		public abstract bool DenyWithLocker { get; set; }
		public abstract bool DenyWithStoredPledge { get; set; }
		public abstract bool AllowCardsGiveout { get; set; }
		public abstract bool AllowUnknownCardsGiveout { get; set; }
		public abstract int GiveoutCardMediaTypeId { get; set; }
		public abstract int ActivityId { get; set; }
		public abstract int ActivityPlaceId { get; set; }

		/// <summary>
		/// Проверить депозит при закрытии счета
		/// </summary>
		[Parameter(true)]
		public abstract bool CheckDepositOnCloseAccount { get; set; }

		/// <summary>
		/// Не выдавать карту для сопровождающего
		/// </summary>
		public abstract bool DoNotGetCardForAttendant { get; set; }

		/// <summary>
		/// Используется для учета отметок GPS-часов
		/// </summary>
		public abstract bool UseForTimeStops { get; set; }

		/// <summary>
		/// Указывает каких посетителей считает этот считыватель: кого привязанного к этому устройству или кого не привязанного (обезличенного) или тех и других
		/// </summary>
		[Parameter(Belvinix.Common.BookingScope.ByDevice)]
		public abstract Belvinix.Common.BookingScope TimeStopScope { get; set; }

		public override string ToString()
		{
			return string.Format("StuffOnly {0}, DenyWithLocker {1}, AllowCardsGiveout {2}, AllowUnknownCardsGiveout {3}, GiveoutCardMediaTypeId {4}, ActivityId {5}, ActivityPlaceId {6}, DoNotGetCardForAttendant {7} CheckDepositOnCloseAccount {8}", StuffOnly, DenyWithLocker, AllowCardsGiveout, AllowUnknownCardsGiveout, GiveoutCardMediaTypeId, ActivityId, ActivityPlaceId, DoNotGetCardForAttendant, CheckDepositOnCloseAccount);
		}

		/// <summary>
		/// The hash combines exactly the fields that Equals compares, so instances that compare
		/// equal also hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return new CompoundValue(StuffOnly, DenyWithLocker, AllowCardsGiveout, AllowUnknownCardsGiveout, GiveoutCardMediaTypeId,
			    ActivityId, ActivityPlaceId, DoNotGetCardForAttendant, CheckDepositOnCloseAccount).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Null is never equal.
			if (obj == null)
				return false;
			// The runtime types must match exactly, so an instance of a different subclass is
			// never equal even when all its compared values match.
			if (obj.GetType() != GetType())
				return false;
			ReaderExtendedData readerEx = (ReaderExtendedData) obj;
			// Both sides already have the same type at this point, so the cast cannot fail. The
			// result is true only when all nine settings match.
			return StuffOnly == readerEx.StuffOnly
			       && DenyWithLocker == readerEx.DenyWithLocker 
			       && AllowCardsGiveout == readerEx.AllowCardsGiveout
			       && AllowUnknownCardsGiveout == readerEx.AllowUnknownCardsGiveout
			       && GiveoutCardMediaTypeId == readerEx.GiveoutCardMediaTypeId
			       && ActivityId == readerEx.ActivityId
			       && ActivityPlaceId == readerEx.ActivityPlaceId
			       && DoNotGetCardForAttendant == readerEx.DoNotGetCardForAttendant
			       && CheckDepositOnCloseAccount == readerEx.CheckDepositOnCloseAccount;
		}
	}
}
