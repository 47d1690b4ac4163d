namespace Belvinix.Core.Data.Model.Hardware
{
	using System;
	using System.Collections;
	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using BLToolkit.TypeBuilder;
	using BLToolkit.Validation;
	using DordaRex.Hardware;
	using Interfaces;
	using Properties;

	[MapField("CommunicationPortId", "Id")]
	[MapField("ComputerId", "RootId")]
	public abstract class CommunicationPort : CommunicationBase, ICommunicationPort
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		protected CommunicationPort()
		{
		}

		/// <summary>
		/// Тип порта
		/// </summary>
		[Parameter(CommunicationType.Com)]
		public abstract CommunicationType Type { get; set; }

		/// <summary>
		/// Номер порта COM
		/// </summary>
		public abstract int Number { get; set; }

		/// <summary>
		/// Скорость работы порта
		/// </summary>
		public abstract int Speed { get; set; }

		/// <summary>
		/// IP
		/// </summary>
		public abstract string Ip { get; set; }

		/// <summary>
		/// Порт
		/// </summary>
		public abstract int IpPort { get; set; }

		/// <summary>
		/// Список котроллеров, подключенных к данному порту;
		/// </summary>
		public abstract EditableList<Controller> Controllers { get; set; }

		/// <summary>
		/// Имя порта
		/// </summary>
		[MapIgnore]
		public override string Name
		{
			// The display name is built from the connection type. COM shows the number, while UDP
			// and TCP show ip:port. Other types show only the type. Assigned values are discarded.
			get
			{
				string address;
				switch (Type)
				{
					case CommunicationType.Com:
						address = ", " + Number;
						break;
					case CommunicationType.Udp:
						address = ", " + Ip + ":" + IpPort;
						break;
					case CommunicationType.Tcp:
						address = ", " + Ip + ":" + IpPort;
						break;
					default:
						address = "";
						break;
				}
				return string.Format("Порт {0}{1}", Type, address);
			}
			set
			{
			}
		}

		/// <summary>
		/// Компьютер, к которому подключен данный порт
		/// </summary>
		public Computer Computer
		{
			get { return _computer; }
			set { _computer = value; }
		}

		/// <summary>
		/// Компьютер, к которому подключен данный порт
		/// </summary>
		IComputer ICommunicationPort.Computer => Computer;

		/// <summary>
		/// Enumerator
		/// </summary>
		public override IEnumerator GetEnumerator()
		{
			// Enumerating a port walks its controllers, which forms one level of the
			// computer→port→controller→reader tree.
			return Controllers.GetEnumerator();
		}

        /// <summary>
        /// Создать новый экземпляр объекта
        /// </summary>
        public new static CommunicationPort CreateInstance()
        {
            return TypeAccessor.CreateInstance<CommunicationPort>();
        }

		/// <summary>
		/// This copies the list into a new array on every call, so changes to the array do not
		/// reach Controllers.
		/// </summary>
		IController[] ICommunicationPort.Controllers => Controllers.ToArray();

		/// <summary>
		/// Each port starts with a fresh Computer instance rather than null.
		/// </summary>
		private Computer _computer = Computer.CreateInstance();
	}
}
