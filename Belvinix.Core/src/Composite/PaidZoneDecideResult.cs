using System;
using System.Collections.Generic;
using Belvinix.Common.Misc;
using Belvinix.Core.Composite.Stirrup;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.MeansOfPay.ServicePointActivities;

namespace Belvinix.Core.Composite
{
	/// <summary>
	/// Расширенный tuple для DecidePaidZone. В случае доработок необходимо не наследовать, а в класс PaidZoneDecideResult
	/// добавлять новые поля. При добавлении полей в PaidZoneDecideResult, необходимо проверять по коду 
	/// PaidZoneDecideResult, добавить их в методы merge в таких файлах как SellFacilityForTicket.cs, SellFacility.cs, и тд.
	/// </summary>
	public class PaidZoneDecideResult : IndicationInfo
	{
		/// <summary>
		/// Время парекровки
		/// </summary>
		public decimal VisitDuration;

		/// <summary>
		/// Сумма скидки
		/// </summary>
		public decimal DiscountAmount;
		/// <summary>
		/// Стек цен
		/// </summary>
		public PriceStack PriceStack;
		/// <summary>
		/// Данные цены
		/// </summary>
		public PriceContext PriceContext;

		/// <summary>
		/// В случае безлимита сюда кладется время усуги <see cref="priceUnitType"/>
		/// <seealso cref="AbonementState"/>
		/// </summary>
		public decimal AttendantAmount;
		/// <summary>
		/// Время операции
		/// </summary>
		public DateTime OperationTime;
		/// <summary>
		/// Использовался ли абонмент с типом "Круглосуточный проход с сопровождающим"
		/// <seealso cref="AbonementSubscriptionPassType"/>
		/// </summary>
		public bool IsAttendantPass;
		/// <summary>
		/// Стек транзакций. <seealso cref="TransactionStack"/>
		/// </summary>
		public TransactionStack TransactionStack;
		/// <summary>
		/// Средство оплаты - бронирование.
		/// </summary>
		public AccountStock BookingAccessType;

		/// <summary>
		/// Обычный способ доступа
		/// </summary>
		public AccountStock ClassicAccessType;
		/// <summary>
		/// Абонементы, которые были использованы для оплаты, если устройство 3 в 1. Ключ - абонемент, значение - сумма списания.
		/// </summary>
		public Dictionary<Data.Model.Abonements.Abonement, decimal> AbonementSubstracts;

		/// <summary>
		/// Конечное дейтвия абонемента по оплаченному времени.
		/// <seealso cref="AbonementSubscriptionPassType" />
		/// </summary>
		public DateTime? AbonementPayedEnd;
		
		/// <summary>
		/// Используется для линковки процатов (<see cref="Data.Model.Procat.ProcatTicket"/>) с проходом (сейчас на данный момент только в созданиии бронирований <see cref="CreateBooking"/>)
		/// </summary>
		public CalculateMixPayResult MixPayResult;
	}
}
