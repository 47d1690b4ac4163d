/*
 * Holds one lesson: the owning super-account id, the target stock id, a display name and the
 * booking spans of its timetable. The second constructor takes the name from the category.
 */
using System;
using System.Collections.Generic;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Bookings;

namespace Belvinix.Core.Data.Model.Trainers
{
	public class Lesson
	{
		public Lesson(Int32 saId, Int32 targetId, String name, List<BookingSpan> spans)
		{
			TrainerId = saId;
			TargetId = targetId;
			Name = name;
			Timetable = spans;
		}

		public Lesson(Int32 saId, Int32 targetId, Category category, List<BookingSpan> spans)
		{
			TrainerId = saId;
			TargetId = targetId;

			Name = category.Name;
			Timetable = spans;
		}

		public Int32 TrainerId { get; private set; }

		public Int32 TargetId { get; private set; }

		public String Name { get; private set; }

		public List<BookingSpan> Timetable { get; set; }
	}
}
