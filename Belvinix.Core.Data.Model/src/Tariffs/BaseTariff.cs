namespace Belvinix.Core.Data.Model.Tariffs
{
	using System;
	using System.Linq;
	using System.Text;

	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using BLToolkit.TypeBuilder;

	using Belvinix.Common;
	using Belvinix.Common.Misc;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Core.Data.Model.Interfaces;

	/// <summary>
	/// Тариф доступа к обслуживанию (базовый)
	/// </summary>
	[TableName("Tariff")]
	[MapField("TariffId", "Id")]
	[MapField("Dependence", "Template.Dependence")]
	[MapField("PayRightId", "PayRight.Id")]
	[MapField("TargetGoodId", "Good.Id")]
	public abstract class BaseTariff : Stock
	{
		#region Fields

		/// <summary>
		/// Объект, предоставляемый в пользование
		/// </summary>
		private EditableValue<Stock> _good;

		/// <summary>
		/// Способ оплаты
		/// </summary>
		private EditableValue<PayMean> _payMean;

		/// <summary>
		/// Тип государственной услуги (объекта предоставления)
		/// </summary>
		private StockName _payRightType = StockName.None;

		/// <summary>
		/// Тип объекта, предоставляемого в пользование (покупаемого)
		/// </summary>
		private StockName _targetGoodType = StockName.None;

		#endregion

		#region BaseTariffProperties
		/// <summary> Способ оплаты</summary>
		[Parameter(BookingPayMethod.Mixed)]
		public abstract BookingPayMethod PayByBooking { get; set; }

		[MapIgnore]
		public abstract TariffTemplate Template { get; set; }

		/// <summary>
		/// Data
		/// </summary>
		[NoInstance, MapIgnore]
		public abstract TariffExtension Extension { get; set; }

		/// <summary> Учетный период </summary>
		[Parameter(TimingScheduleTime.CurrentShiftPlace)]
		[MapField("TimingScheduleTime")]
		public abstract TimingScheduleTime TimingScheduleTime { get; set; }

		#endregion

		#region Ctors
		/// <summary>
		/// Ctor
		/// </summary>
		protected BaseTariff()
		{
			// The extension is created and linked before PayRight and Good are set, with change
			// notification off so construction does not mark the tariff as edited.
			Extension = TypeAccessor<TariffExtension>.CreateInstanceEx();
			NotifyChanges = false;
			Extension.NotifyChanges = false;
			Extension.Tariff = this;

			PayRight = CreateInstance<PayMean>();
			Good = CreateInstance<Stock>();

			// Notification is turned back on and AcceptChanges clears the dirty state, so a
			// freshly built tariff reports IsDirty as false.
			NotifyChanges = true;
			Extension.NotifyChanges = true;
			AcceptChanges();
		}
		#endregion

		/// <summary>
		/// Тариф с оплатой только по броне?
		/// </summary>
		[MapIgnore]
		public bool IsPayByBookingOnly
		{
			get { return PayByBooking == BookingPayMethod.BookingOnly; }
		}

		/// <summary>
		/// Тип объекта, предоставляемого в пользование (покупаемого)
		/// </summary>
		public virtual StockName TargetGoodType
		{
			get 
			{
				// While no type has been set explicitly, the type is derived from the runtime
				// class of Good; once set, the stored value wins.
				if (_targetGoodType == StockName.None && Good != null)
				{
					return MapDataDictionary.GetStockName(Good.GetType());
				}
				return _targetGoodType;
			}
			set
			{
				// The first assignment is taken as is. Later assignments are checked against the
				// runtime type of Good and throw if it maps to a different StockName.
				if (_targetGoodType == StockName.None)
				{
					_targetGoodType = value;
				}
				else
				{
					// When Good is null, a change after the first assignment is silently dropped.
					if (Good != null)
					{
						var s = MapDataDictionary.GetStockName(Good.GetType());
						if (s != StockName.None && s != value)
							throw new ArgumentException(string.Format(Properties.Resources.BaseTariff_TargetGoodType_ErrorFormat, Good.GetType().FullName, s, value));

						_targetGoodType = value;
					}
				}
			}
		}

		/// <summary>
		/// Тип государственной услуги (объекта предоставления)
		/// </summary>
		public virtual StockName PayRightType
		{
			get
			{
				// Same rule as TargetGoodType, applied to PayRight.
				if (_payRightType == StockName.None && PayRight != null)
				{
					return MapDataDictionary.GetStockName(PayRight.GetType());
				}
				return _payRightType;
			}
			set
			{
				if (_payRightType == StockName.None)
				{
					_payRightType = value;
				}
				else
				{
					// When PayRight is null, a change after the first assignment is dropped; the
					// error message reuses the TargetGoodType format.
					if (PayRight != null)
					{
						var s = MapDataDictionary.GetStockName(PayRight.GetType());
						if (s != StockName.None && s != value)
							throw new ArgumentException(string.Format(Properties.Resources.BaseTariff_TargetGoodType_ErrorFormat, PayRight.GetType().FullName, s, value));

						_payRightType = value;
					}
				}
			}
		}

		/// <summary>
		/// Способ оплаты
		/// </summary>
		[Association(ThisKey = "PayRight.Id", OtherKey = "Id", CanBeNull = false)]
		public PayMean PayRight
		{
			get
			{
				return _payMean.Value;
			}
			set
			{
				_payMean.Value = value;

				// The change event is named "PayMean", not "PayRight"; IsDirtyMember and
				// AcceptMemberChanges use the same name.
				if (_payMean.IsDirty)
					OnPropertyChanged("PayMean");
			}
		}

		/// <summary>
		/// Объект, предоставляемый в пользование (покупаемый объект)
		/// </summary>
		public Stock Good
		{
			get
			{
				return _good.Value;
			}
			set
			{
				_good.Value = value;

				if (_good.IsDirty)
					OnPropertyChanged("Good");
			}
		}

		/// <summary>
		/// Изменен ли объект?
		/// </summary>
		[MapIgnore]
		public override bool IsDirty
		{
			get
			{
				// The wrapped Good and PayRight values track their own dirty state, so they are
				// combined with the base flag here.
				return
					base.IsDirty ||
					_good.IsDirty ||
					_payMean.IsDirty;
			}
		}

		/// <summary>
		/// Коммитит внутренние объекты без вызова коммита самого объекта
		/// </summary>
		protected override void AcceptStockChanges()
		{
			_good.AcceptChanges();
			_payMean.AcceptChanges();
			base.AcceptStockChanges();
		}

		/// <summary>
		/// Возвращает значение, указывающее изменен ли указанный член объекта
		/// 
		/// </summary>
		/// <param name="memberName">Название члена объекта</param>
		/// <returns>true, если значение было изменено; в противном случае - false.</returns>
		public override bool IsDirtyMember(string memberName)
		{
			// These names must match the ones raised by the PayRight and Good setters.
			if (memberName == "PayMean") return _payMean.IsDirty;
			if (memberName == "Good") return _good.IsDirty;

			return base.IsDirtyMember(memberName);
		}

		/// <summary>
		/// Завершает изменение указанного (или всех) члена объекта.
		/// </summary>
		/// <param name="memberName">Название члена объекта. null, если все.</param>
		public override void AcceptMemberChanges(string memberName)
		{
			if (memberName == "Good") _good.AcceptChanges();
			if (memberName == "PayMean") _payMean.AcceptChanges();

			base.AcceptMemberChanges(memberName);
		}

		/// <summary>
		/// Оценивает стоимость предоставления услуги в указанном контексте
		/// </summary>
		/// <param name="context">Контекст</param>
		public PriceStack Calculate(PriceContext context)
		{
			PriceStack result = PriceStack.CreateInstance();

			// Calculate changes the context it is given: it resets FromShiftRab and may fill in
			// TimingScheduleTime, Time, Day and IsPayByBooking.
			context.FromShiftRab = new TimeSpan(0);
			if (context.TimingScheduleTime == null)
				context.TimingScheduleTime = TimingScheduleTime;

			// When the context has no timing scheme, the tariff's own scheme is used.
			result.TimingScheduleTime = context.TimingScheduleTime.Value;
			result.PayBookingMethod = PayByBooking;

			// Если категория клиента не поддерживает что-то из способов оплаты в тарифе,
			// сразу выходим.
			if (context.PayMeanMethods != null && !context.PayMeanMethods.Contains(PayByBooking))
			{
				result.Allow = false;
				return result;
			}

			// The reference time is moved only for a non-manual scheme with a real period whose
			// ends are not both equal to Time. CurrentShiftPlace uses From, other schemes use To,
			// and PriceReason keeps Time.
			if (context.TimingScheduleTime != TimingScheduleTime.Manual &&
				context.From != DateTime.MinValue && context.To != DateTime.MinValue && (context.From != context.Time || context.To != context.Time))
			{
				if (context.TimingScheduleTime != TimingScheduleTime.PriceReason)
					context.Time = context.TimingScheduleTime == TimingScheduleTime.CurrentShiftPlace ? context.From : context.To;

				// When the calendar has no day type for the time, the day type already in the
				// context is kept.
				context.Day = context.Calendar.GetDayType(context.Time) ?? context.Day;
			}

			context.IsPayByBooking = IsPayByBookingOnly;

			Extension.Calculate(null, this, context, result);
			// For timed pricing with time marks, an allowed result's Count is forced to the
			// context's total minutes.
			if (context.IsTimeMarksSet && context.IsTiming)
				if (context.TotalMinutes.Value != result.Count)
					if (result.Allow)
						result.Count = context.TotalMinutes.Value;

			return result;
		}

		/// <summary>
		/// Получить понятное человеку описание тарифа 
		/// </summary>
		/// <param name="tariff">Тариф, описание которого возвращается, или null</param>
		public static string GetUserFriendlyTariffDescr(BaseTariff tariff)
		{
			string result = String.Empty;

			if (tariff == null)
			{
				result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_NoTariff;
			}
			else
			{
				// Dependence is treated as flags, but only the listed combinations get a text; any
				// other value returns an empty string.
				switch (tariff.Template.Dependence)
				{
					case TarriffDependence.None:
						result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_SimpleTariff;
						break;
					case TarriffDependence.DayType:
						result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_DayTypeTariff;
						break;
					case TarriffDependence.Schedule:
						result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_ScheduleTariff;
						break;
					case TarriffDependence.DayType | TarriffDependence.Schedule:
						result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_DayTypeScheduleTariff;
						break;
					case TarriffDependence.Extended:
						result = Properties.Resources.BaseTariff_GetUserFriendlyTariffDescr_TariffEx;
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Create deep copy of tariff
		/// </summary>
		/// <param name="source">The source tariff to make a copy of</param>
		/// <returns>A copy of the original tariff</returns>
		public static BaseTariff CopyAsNew(BaseTariff source)
		{
			// PayRight, Good and Template are shared with the source, not copied; only the
			// extension tree is cloned and then re-pointed at the new tariff.
			var result = CreateInstance<BaseTariff>();

			result.Template = source.Template;
			result.PayRight = source.PayRight;
			result.Good = source.Good;
			result.TimingScheduleTime = source.TimingScheduleTime;
			result.PayByBooking = source.PayByBooking;

			result.Extension = (TariffExtension) source.Extension.Clone();
			result.Extension.Tariff = result;

			return result;
		}

		/// <summary>
		/// Человекочитаемое описание тарифа
		/// </summary>
		public override string ToString()
		{
			// Good and PayRight must implement INamedEntity, or the cast throws.
			return string.Format(Properties.Resources.BaseTariff_ToString_Format, ((INamedEntity)Good).Name, ((INamedEntity)PayRight).Name);
		}

		/// <summary> Получить имя типа сущности для журнала </summary>
		public override string GetAuditEntityName()
		{
			return Properties.Resources.BaseTariff_GetAuditEntityName;
		}

		/// <summary>  Получить имя этого объекта для журнала </summary>
		public override string GetAuditName()
		{
			return string.Format("#{0} {1} {2}", Id, GetAuditEntityName(), ToString());
		}

		/// <summary>
		/// Возвращает полное описание тарифа
		/// </summary>
		public string GetDescription()
		{
			var sb = new StringBuilder(1024);
			sb.AppendLine(ToString());

			sb.AppendLine(Properties.Resources.BaseTariff_GetDescription_TimeRegime + ALVITIA.Common.Caption.LocalizedEnumConverter.EnumToString(TimingScheduleTime));

			Extension.AppendDescrition(sb, " ");
			return sb.ToString();
		}

		/// <summary>
		/// Возвращает значение, указывающее, поддерживается ли организация счета
		/// по броне для текущего объекта приобретения.
		/// </summary>
		/// <returns>true - если поддерживается, иначе - false</returns>
		public bool CanBePaiedByBooking()
		{
			// Billing by booking is only allowed when the purchased object is a facility type or a
			// paid zone.
			return Good is Facilities.FacilityType || Good is PaidZones.PaidZone;
		}

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли тариф обслуживающих
		/// </summary>
		public bool SupportsAttendants()
		{
			return Good is PaidZones.PaidZone;
		}

		/// <summary>
		/// Возвращает значение, указывающее может ли тариф поддерживать учетные периоды не по умолчанию
		/// </summary>
		public bool CanBeTiming()
		{
			return
				Good is Facilities.FacilityType ||
				Good is PaidZones.PaidZone ||
				Good is Procat.ProcatCategory ||
				Good is Abonements.AbonementType;
		}
	}
}
