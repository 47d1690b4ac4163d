using System;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Transactions
{
	/// <summary>
	/// Описывает детали транзакции.
	/// </summary>
	[MapField("StockInfoIdFrom", "StockInfoFrom.Id")]
	[MapField("StockInfoIdTo", "StockInfoTo.Id")]
	[MapField("MasterTransactionId", "MasterTransaction.Id")]
	public class TransactionDetail
	{

		#region Constructors

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public TransactionDetail()
		{
			// Placeholder objects give the "X.Id" mappings a target and keep ToString free of null
			// errors.
			MasterTransaction = new MasterTransaction();
			StockInfoFrom = Stock.CreateInstance<AccountStock>();
			StockInfoTo = Stock.CreateInstance<AccountStock>();
		}
		#endregion

		#region PrimaryId relative meats
		/// <summary>
		/// Идентификатор записи.
		/// </summary>
		[MapField("TransactionDetailId")]
		[PrimaryKey]
		[GlobalKey]
		[Identity]
		public int Id { get; set; }

		#endregion

		#region Relations
		/// <summary>
		/// Транзакции, к которым относится детализация.
		/// </summary>
		[Association(CanBeNull = false, ThisKey = "MasterTransactionId", OtherKey = "Id")]
		[Relation]
		[NonUpdatable]
		public MasterTransaction MasterTransaction { get; set; }

		/// <summary>
		/// The Id lives on the MasterTransaction object, so setting it changes the Id of that
		/// shared transaction as well.
		/// </summary>
		public int MasterTransactionId
		{
			get { return MasterTransaction.Id; }
			set { MasterTransaction.Id = value; }
		}

		#endregion

		#region Associations


		/// <summary>
		/// Сток, со счета которого произведено перечисление средств,
		/// в рамках данной детали транзакции.
		/// </summary>
		[Association(CanBeNull = true, OtherKey = "Id", ThisKey = "StockInfoFrom.Id")]
		public AccountStock StockInfoFrom { get; set; }

		/// <summary>
		/// Сток, на счет которого произведено зачисление средств,
		/// в рамках данной детали транзакции.
		/// </summary>
		[Association(CanBeNull = true, OtherKey = "Id", ThisKey = "StockInfoTo.Id")]
		public AccountStock StockInfoTo { get; set; }

		#endregion
		/// <summary>
		/// Id счета отправителя, совершающего транзакцию.
		/// </summary>
		[Nullable]
		[NullValue(0L)]
		public int SuperAccountIdFrom { get; set; }

		/// <summary>
		/// Id счета принимающего средства по данной транзакции.
		/// </summary>
		[Nullable]
		[NullValue(0L)]
		public int SuperAccountIdTo { get; set; }

		/// <summary>
		/// Сток для кого предназначены отправленные средства.
		/// </summary>
		public AccountStock TargetStock { get; set; }

		/// <summary>
		/// Количество перечисляемых средств.
		/// </summary>
		public Decimal Amount { get; set; }

		public override string ToString()
		{
			// Placeholders 5 and 6 are the stock types, while 3 and 4 are their Ids.
			return string.Format("#{0}, sa {1} -> {2}, stock {3}({5}) -> {4}({6}), amount {7}", Id, SuperAccountIdFrom,
								 SuperAccountIdTo, StockInfoFrom.Id, StockInfoTo.Id, StockInfoFrom.StockType, StockInfoTo.StockType,
								 Amount);
		}

		public string ToString(string typeSaFrom, string typeSaTo)
		{
			// A null type name is left out, so the account Id shows with no brackets.
			return string.Format("#{0}, sa {1}{8} -> {2}{9}, stock {3}({5}) -> {4}({6}), amount {7}", Id, SuperAccountIdFrom,
								 SuperAccountIdTo, StockInfoFrom.Id, StockInfoTo.Id, StockInfoFrom.StockType, StockInfoTo.StockType,
								 Amount, typeSaFrom == null ? string.Empty : "(" + typeSaFrom + ")", typeSaTo == null ? string.Empty : "(" + typeSaTo + ")");
		}
	}
}
