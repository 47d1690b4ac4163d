namespace Belvinix.Core.Data.Model.Hardware
{
	using System.Collections;
	using BLToolkit.DataAccess;
    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.Reflection;
    using BLToolkit.TypeBuilder;
	using DordaRex.Hardware;

	/// <summary>
	/// Контроллер системы контроля доступа (обычно 2 считывателя или шлюз)
	/// </summary>
	[MapField("ControllerId", "Id")]
	[MapField("CommunicationPortId", "RootId")]
	public abstract class Controller : CommunicationBase, IController
	{
		/// <summary>
		/// Each controller is created with a placeholder port, so Port is non-null until it is
		/// replaced.
		/// </summary>
		private CommunicationPort _port = CommunicationPort.CreateInstance();
		/// <summary>
		/// Конструктор
		/// </summary>
		protected Controller()
		{
		}

		/// <summary>
		/// Тип контроллера
		/// </summary>
		[Parameter(ControllerType.Bpql233)]
		public abstract ControllerType Type { get; set; }

		/// <summary>
		/// Адрес контроллера
		/// </summary>
		public abstract int Code { get; set; }

		/// <summary>
		/// Активен ли данный контроллер
		/// </summary>
		[Parameter(true)]
		public abstract bool IsActive { get; set; }

		/// <summary>
		/// Маска для отображения внутренних сообщений контроллера
		/// </summary>
		[Parameter(2139062143)]
		public abstract int IndicationMask { get; set; }

		/// <summary>
		/// Список считывателей, подключенный к данному контроллеру;
		/// </summary>
		public abstract EditableList<Reader> Readers { get; set; }

		/// <summary>
		/// Порт, к которому данный контроллер подключен
		/// </summary>
		public CommunicationPort Port { get { return _port; } set { _port = value; } }

		/// <summary>
		/// The cast throws InvalidCastException if the interface is given a port of another
		/// ICommunicationPort implementation.
		/// </summary>
		ICommunicationPort IController.Port { get { return Port; } set { Port = (CommunicationPort)value; } }

		/// <summary>
		/// coll
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			// Enumerating a controller walks its readers, which are the leaves of the tree.
			return Readers.GetEnumerator();
		}

        /// <summary>
        /// Создать новый экземпляр объекта
        /// </summary>
        public new static Controller CreateInstance()
        {
            return TypeAccessor.CreateInstance<Controller>();
        }

		IReader[] IController.Readers => Readers.ToArray();
	}
}
