namespace Belvinix.Core.Data.Model.Hardware
{
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using BLToolkit.TypeBuilder;
	using Belvinix.Common;
	using Belvinix.Common.Misc.DataAccess;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Core.Data.Model.Misc;
	using ALVITIA.Common.CardStuff;
	using DordaRex.Hardware;
	using Properties;
	using EntryType = DordaRex.Hardware.EntryType;

	/// <summary>
	/// Считыватель
	/// </summary>
	[MapField("ReaderId", "Id")]
	[MapField("GeographyId", "Place.Id")]
	[MapField("ControllerId", "RootId")]
	public abstract class Reader : CommunicationBase, ITimeDelay, IReader
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		protected Reader()
		{	
		}

		/// <summary>
		/// Режим работы
		/// </summary>
		[Parameter(ReaderRegime.Passive)]
		public abstract ReaderRegime Regime { get; set; }

		/// <summary>
		/// Вход/выход
		/// </summary>
		[Parameter(EntryType.Entrance)]
		public abstract EntryType Entry { get; set; }

		/// <summary>
		/// Адрес на порту/контроллере
		/// </summary>
		[Parameter(1)]
		public abstract int Code { get; set; }

		/// <summary>
		/// Как используется считыватель
		/// </summary>
		[Parameter(ReaderUseType.Unknown)]
		public abstract ReaderUseType Use { get; set; }

		/// <summary>
		/// Запрещать выдачу при ненулевом инвентаре
		/// </summary>
		[Parameter(false)]
		public abstract bool DenyWithInventory { get; set; }

		/// <summary>
		/// Запрещать при ненулевом долге клиента
		/// </summary>
		[Parameter(false)]
		public abstract bool DenyWithDebt { get; set; }

		/// <summary>
		/// This has no default Parameter, so it starts at 0.
		/// </summary>
		public abstract int FacilityId { get; set; }

		[Parameter(false)]
		public abstract bool DenyWithoutStoredPledge { get; set; }

		/// <summary>
		/// Режим конвертирования Hex кода карты Уника в Dec
		/// </summary>
		[Parameter(CodeConvert.NoConvertHex)]
		public abstract CodeConvert CodeConvert { get; set; }

		/// <summary>
		/// Положение считывателя в бухте
		/// </summary>
		public abstract Geography Place { get; set; }

		/// <summary>
		/// Направляющий код
		/// </summary>
		[Parameter(Direction.Unknown)]
		public abstract Direction DirectionCode { get; set; }

		/// <summary>
		/// Можно закрывать кард-счет непосредственно при пропуске этим считывателем?
		/// </summary>
		[Parameter(false)]
		public abstract bool CloseClientAccount { get; set; }

		/// <summary>
		/// Временная задержка на считывании в секундах
		/// </summary>
		[Parameter(1)]
		public abstract float TimeDelay { get; set; }

		/// <summary>
		/// Данные, сериализуемые в XML
		/// </summary>
		[MemberMapper(typeof(SerializationMapper))]
		public abstract ReaderExtendedData ExtendedData { get; set; }

		/// <summary>
		/// Имя объекта.
		/// </summary>
		[MapIgnore]
		public override string Name
		{
			// The name is derived from Code only, and set is ignored.
			get { return string.Format(Resources.Reader_Name_Format, Code); }
			set
			{
			}
		}

		public Controller Controller
		{
			get { return _controller; }
			set { _controller = value; }
		}

		IController IReader.Controller
		{
			get { return Controller; }
			// The cast throws if the value is not a Controller.
			set { Controller = (Controller)value; }
		}

        /// <summary>
        /// Создать новый экземпляр объекта
        /// </summary>
		public new static Reader CreateInstance()
        {
            return TypeAccessor.CreateInstance<Reader>();
        }

		/// <summary>
		/// These wrappers read and write ExtendedData directly. A null ExtendedData makes them
		/// throw NullReferenceException.
		/// </summary>
		[MapIgnore]
		public bool StuffOnly { get { return ExtendedData.StuffOnly; } set { ExtendedData.StuffOnly = value; } }

		[MapIgnore]
		public bool DenyWithLocker { get { return ExtendedData.DenyWithLocker; } set { ExtendedData.DenyWithLocker = value; } }

		[MapIgnore]
		public int ActivityId { get { return ExtendedData.ActivityId; } set { ExtendedData.ActivityId = value; } }

		[MapIgnore]
		public int ActivityPlaceId { get { return ExtendedData.ActivityPlaceId; } set { ExtendedData.ActivityPlaceId = value; } }

		/// <summary>
		/// Each reader is created with a placeholder controller, so Controller is non-null by
		/// default.
		/// </summary>
		private Controller _controller = Controller.CreateInstance();
	}
}
