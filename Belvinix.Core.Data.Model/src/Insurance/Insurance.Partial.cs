/*
 * Models sold insurance as an account stock valid from Start to End, with the period computed by
 * the time pattern of its category. A sale activates the insurance through the pattern, or
 * prolongs it if the pattern was already applied. UndoActivate rolls back the three fields that
 * activation touches. Tag, TimePattern and the alarm window are all read from StockCategory, which
 * must implement ITag, ITimePattern and be an InsuranceCategory respectively.
 */
namespace Belvinix.Core.Data.Model.Insurance
{
	using BLToolkit.Mapping;
	using Belvinix.Common.Misc;
	using Belvinix.Common.Misc.Extensions.System;
	using Belvinix.Core.Data.Model.Accounting;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Core.Data.Model.Seller;
	using Belvinix.Core.Data.Model.Tariffs;
	using Properties;

	public abstract class Insurance : AccountStock, IAccountTag, ITag, ITimeable
	{
		/// <summary>
		/// Применен ли шаблон активации
		/// </summary>
		public abstract bool IsTimePatternApplied { get; set; }

		/// <summary>
		/// Начало действия
		/// </summary>
		[Nullable]
		public abstract System.DateTime Start { get; set; }

		/// <summary>
		/// Окончание действия
		/// </summary>
		[Nullable]
		public abstract System.DateTime End { get; set; }

		/// <summary>
		/// Расписание
		/// </summary>
		public abstract StockList<TimingSchedule> Schedule { get; }

		/// <summary>
		/// Приостановки
		/// </summary>
		public abstract StockList<TimableHold> Holds { get; }

		/// <summary>
		/// Используется ли расписание
		/// </summary>
		[MapIgnore]
		public abstract bool WithSchedule { get; }

		/// <summary>
		/// Ссылка на Тег, из категории
		/// </summary>
		public Tag Tag
		{
			// The cast throws if the category does not implement ITag. The setter ignores any
			// value.
			get { return ((ITag)StockCategory).Tag; }
			set { }
		}

		public void TryActivate()
		{
			// Treats the call as a sale happening at the current time.
			TryActivate(true, DateTimeExtensions.Now);
		}
		/// <summary>
		/// Попытаться активировать страховку
		/// </summary>
		public void TryActivate(bool isSell, System.DateTime now)
		{
			// Only FromSell patterns can be activated here. Any other pattern type raises
			// InvalidOperationException.
			if (TimePattern.Type != Belvinix.Common.TimePatternType.FromSell)
				throw new System.InvalidOperationException("TimePattern should be 'FromSell'");
			TimePattern.SetTimePattern(this, isSell ,now);
		}

		/// <summary>
		/// Отменить активацию страховку
		/// </summary>
		public void UndoActivate()
		{
			// Returns Start, End and IsTimePatternApplied to their last accepted values, undoing
			// what SetTimePattern changed.
			RejectMemberChanges("Start");
			RejectMemberChanges("End");
			RejectMemberChanges("IsTimePatternApplied");
		}

		/// <summary>
		/// Продлить страховку
		/// </summary>
		public void Prolongate(System.DateTime now)
		{
			// Clearing the flag lets SetTimePattern apply the pattern again.
			IsTimePatternApplied = false;
			bool isNotExpired = now < End;
			System.DateTime start = Start;
			// If the insurance is still active, the new period is computed from the old End and
			// the old Start is restored. For example, with End on day 10 and now on day 1,
			// coverage is extended from day 10 and the original Start stays in place. If it has
			// already expired, the pattern starts the period from now.
			TimePattern.SetTimePattern(this, true, isNotExpired ? End : now);
			if (isNotExpired)
				Start = start;
		}

		/// <summary>
		/// Используемый шаблон активации посетителей
		/// </summary>
		public TimePattern TimePattern
		{
			get { return ((ITimePattern)StockCategory).TimePattern; }
		}

		/// <summary>
		/// Имя объекта учета.
		/// </summary>
		[MapIgnore]
		public override string Name
		{
			get { return StockCategory == null ? string.Empty : StockCategory.Name; }
			set { }
		}

		[MapIgnore]
		public string Description
		{
			get
			{
				if (!IsActive)
					return Resources.AccountStockNotActive;

				var now = DateTimeExtensions.Now;
				// Inactive and already ended insurance both show the same not-active text.
				if (!this.IsNotEnded(now))
					return Resources.AccountStockNotActive;

				// Moving now forward by AlarmMinutes tests whether the end falls inside the alarm
				// window. For example, with 60 alarm minutes and 30 minutes left, the
				// will-end-soon text is shown. The cast throws if the category is not an
				// InsuranceCategory.
				if (!this.IsNotEnded(now.AddMinutes(((InsuranceCategory)StockCategory).AlarmMinutes)))
					return string.Format(Resources.Insurance_Description_WillEndSoon, ReportsHelper.GetUserFriendlyDurationValue(End - now));

				return string.Format(Resources.Insurance_Description_TimeLeft, ReportsHelper.GetUserFriendlyDurationValue(End - now));
			}
		}

		public override void ProcessSell(IParameterResolver resolver)
		{
			var timed = resolver as ITimeableParameterResolver;

			// Resolvers that do not implement ITimeableParameterResolver are rejected with
			// ArgumentException.
			if (!(resolver is ITimeableParameterResolver))
				throw new System.ArgumentException("resolver should be of type ITimeableParameterResolver");

			// The resolver's sell time is used first. When it is null, the operation time is used
			// instead.
			var sellTime = timed.SellTime() ?? resolver.OperationTime();
			if (IsTimePatternApplied)
				Prolongate(sellTime);
			else
				TryActivate(true, sellTime);
		}
	}
}
