using System;
using System.Collections.Generic;
using System.Diagnostics;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Transactions
{
	/// <summary>
	/// Транзакция обслуживания клиента.
	/// </summary>
	[MapField("MasterTransactionId", "Id")]
	[MapField("GeographyId", "Place.Id")]
	[MapField("ServicePointId", "ServicePoint.Id")]
	public class MasterTransaction : ISetId
	{

		/// <summary>
		/// Имя текущего процесса.
		/// </summary>
		private static readonly string CurrentProcess;

		#region Sender and Receiver cp Account IDs

		/// <summary>
		/// Счет отправления.
		/// </summary>
		[Nullable]
		[NullValue(0L)]
		public int SuperAccountFrom { get; set; }

		/// <summary>
		/// Счет получения.
		/// </summary>
		[Nullable]
		[NullValue(0L)]
		public int SuperAccountTo { get; set; }

		#endregion

		/// <summary>
		/// Время транзакции.
		/// </summary>
		public DateTime TransTime { get; set; }

		/// <summary>
		/// Идентификатор пользователя.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// Машина, с которой совершается действие.
		/// </summary>
		public string Machine { get; set; }

		/// <summary>
		/// Внешнее поле для любой информации, расширяемой потом.
		/// </summary>
		public string ExternalId { get; set; }

		/// <summary>
		/// Идентификатор строки учета юридической привязанности 
		/// собственна организация (счет).
		/// </summary>
		public int? SecSubjectId { get; set; }

		/// <summary>
		/// Id чека, в котором совершена операция
		/// </summary>
		public int? CheckDetailId { get; set; }

		/// <summary>
		/// Серверное время транзакции
		/// </summary>
		[NonUpdatable]
		public DateTime ServerTime { get; set; }

		/// <summary>
		///    Коллекция деталей транзакции.     
		/// </summary>
		public List<TransactionDetail> Details { get; set; }

		/// <summary>
		/// Географическое положение транзакции.
		/// </summary>
		[Relation]
		[Association(CanBeNull = true, ThisKey = "Place.Id", OtherKey = "Id")]
		public Geography Place { get; set; }

		/// <summary>
		/// Признак того, работает ли АРМ в оффлайне
		/// </summary>
		[Parameter(false)]
		public bool IsOffline { get; set; }

		#region PrimaryId relative meats
		/// <summary>
		/// The key is not updatable, and the setter exists so a saved Id can be assigned back.
		/// </summary>
		[PrimaryKey]
		[NonUpdatable]
		public int Id { get; set; }

		#endregion

		/// <summary>
		/// Точка обслуживания, в рамках которой выполняется транзакция.
		/// </summary>
		public ServicePoints.Base.ServicePoint ServicePoint { get; set; }

		#region Constructors

		static MasterTransaction()
		{
			// The process name is read once per type, not for each new transaction.
			CurrentProcess = Process.GetCurrentProcess().ProcessName;
		}

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public MasterTransaction()
		{
			// For example, "HOST@App" gives "HOST@App"; longer values are cut to 50 characters.
			Machine = Environment.MachineName + "@" + CurrentProcess;
			if (Machine.Length > 50) Machine = Machine.Substring(0, 50);
			Details = new List<TransactionDetail>();
			// A placeholder Geography keeps Place non-null, so the "Place.Id" mapping always has a
			// target.
			Place = Stock.CreateInstance<Geography>();
		}

		/// <summary>
		/// Создает простую транзакцию обслуживания клиента.
		/// </summary>
		/// <param name="transTime">Временная метка.</param>
		/// <param name="superAccountFrom">Супераккаунт отправитель.</param>
		/// <param name="superAccountTo">Супераккаунт получатель.</param>
		/// <param name="userId">Идентификатор пользователя.</param>
		/// <param name="details">Колекция деталей транзакции.</param>
		protected MasterTransaction(DateTime transTime, int superAccountFrom, int superAccountTo,
									string userId, List<TransactionDetail> details)
			: this()
		{
			TransTime = transTime;
			SuperAccountFrom = superAccountFrom;
			SuperAccountTo = superAccountTo;
			UserId = userId;
			// The passed list replaces the empty one from this(), and the list is shared with the
			// caller.
			Details = details;
		}
		#endregion
	}
}
