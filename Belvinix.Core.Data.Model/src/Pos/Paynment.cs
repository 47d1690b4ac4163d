using System;
using System.Collections.Generic;

namespace Belvinix.Core.Data.Model.Pos
{
	/// <summary>
	/// Класс повествует о том чем расплачиваться. 
	/// Имеются 6 типов: налик, без налчика, +еще 4. 
	/// Подсчитывает каждый тип и может вычислить сумму по чеку.
	/// </summary>
	public class Paynment
	{
		/// <summary>
		/// Баланс, 6 типов оплат.
		/// </summary>
		private decimal[] _pays = new decimal[6];

		/// <summary>
		/// Добавление типа оплаты и суммы
		/// </summary>
		/// <param name="payCode"> Код типа оплаты <see cref="PaynmentType.Codes"/></param>
		/// <param name="sum">Сумма.</param>
		public void Add(uint payCode, decimal sum)
		{
			// Codes 0..5 index the six slots of _pays; anything above 5 would fall outside the
			// array, so it is rejected here.
			if (payCode > 5)
			{
				throw new ArgumentException(string.Format("Неподдержиываемый тип оплаты: {0}", payCode));
			}
			// Repeated calls with the same code accumulate, so paying 300 cash then 200 cash
			// leaves 500 in slot 0.
			_pays[(int)payCode] += sum;
		}

		/// <summary>
		/// Сумма чека.
		/// </summary>
		/// <returns>Сумма по чеку.</returns>
		public decimal GetSum()
		{
			// The check total is the plain sum of all six slots, whatever their CanChange flag.
			var rez = new decimal();
			foreach (var d in _pays)
				rez += d;
			return rez;
		}

		/// <summary>Возвращает значение оплаты конкретного типа.</summary>
		/// <param name="payCode">Код типа оплаты.</param>
		public decimal GetSum(uint payCode)
		{
			// No range check here: a code above 5 throws IndexOutOfRangeException instead of the
			// ArgumentException from Add.
			return _pays[(int) payCode];
		}

		/// <summary>
		/// Проверка на возможность оплаты и сдачи.
		/// возможные результаты:
		/// OK - все хорошо.
		/// NotEnough - денег не хватает.
		/// NoChange - сдача не возможна, нет подходящих типов оплаты.
		/// Fails - оплат, с которых можно выдать сдачу, не хватает на всю сдачу.
		/// </summary>
		public ValidateResult Validate(decimal sum)
		{
			var priceSum = GetSum();
			// An exact match is accepted before any change rules are looked at.
			if (priceSum == sum)
			{
				return ValidateResult.OK;
			}
			if (priceSum < sum)
			{
				return ValidateResult.NotEnough;
			}

			// GetTypes returns copies, so the CanChange flags are read as they stand at this
			// moment and later SetCanChange calls do not affect this run.
			var types = PaynmentType.GetTypes();
			// Остаток сдачи
			var forPay = priceSum - sum;

			// собственно операции
			decimal changeBY = default(decimal);
			// With a price of 1000, cash 700 and card 500: change-capable 700, non-change 500,
			// change due 200.
			decimal noChangeBY = default(decimal);

			foreach (var t in types)
			{
				if (t.CanChange)
				{
					changeBY += GetSum(t.Code);
				}
				else
				{
					noChangeBY += GetSum(t.Code);
				}
			}

			// Заплатили без сдачи
			if (sum < noChangeBY)
			{
				// The non-change types alone exceed the price, so the surplus would have to be
				// returned from a type that cannot give change.
				return ValidateResult.NoChange;
			}

			// Деньги когда сдают есть.
			if (changeBY >= forPay)
			{
				// The change-capable types cover the whole surplus, e.g. 700 cash against 200
				// change due.
				return ValidateResult.OK;
			}

			// Что еще осталось-переплата 
			return ValidateResult.Fails;
		}

		/// <summary>
		/// OK must stay 0; the other values follow in declaration order.
		/// </summary>
		public enum ValidateResult
		{
			OK = 0,
			NotEnough,
			NoChange,
			Fails
		}
	}

	
	/// <summary>
	/// Описывает характеристики способа оплаты
	/// </summary>
	public sealed class PaynmentType : ICloneable
	{
		/// <summary> Список констант, описывающих коды типов оплату.
		/// Сделан для удобства работы.</summary>
		public static class Codes
		{
			/// <summary>
			/// Each value equals the slot index in Paynment._pays and the position in the
			/// PaynmentType type list.
			/// </summary>
			public static readonly uint Cash = 0;
			public static readonly uint NoCash = 1;
			public static readonly uint Pay3 = 2;
			public static readonly uint Pay4 = 3;
			public static readonly uint Pay5 = 4;
			public static readonly uint Pay6 = 5;
		}

		/// <summary>
		/// Список всех существующих типов оплаты
		/// </summary>
		private static List<PaynmentType> _types;

		/// <summary>
		/// Код типа оплаты
		/// </summary>
		private uint _code;
		/// <summary>
		/// Можно ли с такого типа давать/сдавать сдачу
		/// </summary>
		public bool CanChange;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="code">Код типа оплаты.</param>
		private PaynmentType(uint code)
		{
			_code = code;
		}

		/// <summary>
		/// Статический конструктор, инициализирует типы оплаты, сдача разрешена только с наличных.
		/// </summary>
		static PaynmentType()
		{
			// Codes are assigned 0..5 in order, so a type's index in _types always equals its
			// Code.
			_types = new List<PaynmentType>(6);
			// Создаем возможные типы 
			for (uint i = 0; i < 6; ++i)
			{
				_types.Add(new PaynmentType(i));
			}
			// By default only cash (code 0) may give change.
			_types[0].CanChange = true;
		}

		/// <summary>
		/// Возвращает устойчивый список типов оплат. Возвращаются копии описаний типов
		/// </summary>
		public static List<PaynmentType> GetTypes()
		{
			var list = new List<PaynmentType>(_types.Count);
			foreach (var c in _types)
			{
				// Clones are handed out so callers cannot change the shared flags through the
				// returned list.
				list.Add((PaynmentType)c.Clone());

			}
			return list;
		}

		/// <summary>
		/// Устанавливает признак "можно ли с такого типа давать/сдавать сдачу"
		/// </summary>
		/// <param name="code">Код типа оплаты.</param>
		/// <param name="isCanChange">Можно ли с этого типа платежа производить сдачу?</param>
		public static void SetCanChange(uint code, bool isCanChange)
		{
			// Changes the shared list, so it affects every later GetTypes and Validate call; a
			// code above 5 throws.
			_types[(int)code].CanChange = isCanChange;
		}

		#region  свойства

		/// <summary>
		/// Код типа оплаты.
		/// </summary>
		public uint Code
		{
			get
			{
				return _code;
			}
		}

		#endregion

		#region ICloneable

		/// <summary>
		/// Копирование неглубокое
		/// </summary>
		public object Clone()
		{
			// Memberwise copy is enough because the type holds only value fields.
			return MemberwiseClone();
		}

		#endregion
	}
}
