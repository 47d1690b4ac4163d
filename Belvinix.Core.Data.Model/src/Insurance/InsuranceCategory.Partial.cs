namespace Belvinix.Core.Data.Model.Insurance
{
	using System;
	using BLToolkit.Mapping;
	using BLToolkit.TypeBuilder;
	using Base;

	[MapField("TagId", "Tag.Id")]
	public abstract class InsuranceCategory : TimableCategory, ITag 
	{
		/// <summary>
		/// Тег для разделения доступа
		/// </summary>
		public abstract Tag Tag { get; set; }

		/// <summary>
		/// Время отображения напоминаний 
		/// </summary>
		[MapField("ExpectedExitMinutes")]
		[Parameter(60)]
		public abstract int AlarmMinutes { get; set; }

		/// <summary>
		/// Время отображения напоминаний (часть)
		/// </summary>
		[MapIgnore]
		public TimeSpan AlarmTime
		{
			// Fractional minutes are truncated on set. For example, 90.7 minutes becomes 90.
			get { return TimeSpan.FromMinutes(AlarmMinutes); }
			set { AlarmMinutes = (int)value.TotalMinutes; }
		}

		/// <summary>
		/// Часть <see cref="AlarmMinutes"/>, отображающая минуты
		/// </summary>
		[MapIgnore]
		public int AlarmMinuts
		{
			// This splits AlarmMinutes into days, hours and minutes. For example, 1530 gives 1
			// day, 1 hour, 30 minutes. Each setter rebuilds the total from the other two parts, so
			// an out-of-range part carries over.
			get { return AlarmMinutes % 60; }
			set { AlarmMinutes = AlarmDays * 24 * 60 + AlarmHours * 60 + value; }
		}

		/// <summary>
		/// Часть <see cref="AlarmMinutes"/>, отображающая часы
		/// </summary>
		[MapIgnore]
		public int AlarmHours
		{
			get { return ((AlarmMinutes - AlarmMinuts) / 60) % 24; }
			set { AlarmMinutes = AlarmDays * 24 * 60 + AlarmMinuts + value * 60; }
		}

		/// <summary>
		/// Часть <see cref="AlarmMinutes"/>, отображающая сутки
		/// </summary>
		[MapIgnore]
		public int AlarmDays
		{
			get { return (AlarmMinutes - AlarmMinuts) / 60 / 24; }
			set { AlarmMinutes = AlarmHours * 60 + AlarmMinuts + value * 24 * 60; }
		}

		/// <summary>
		/// Сумма страховки
		/// </summary>
		[MapField("PrepayAmount")]
		public abstract decimal Amount { get; set; }
	}
}
