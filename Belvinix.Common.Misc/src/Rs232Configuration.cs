/*
 * Holds serial-port settings as abstract properties whose defaults come from Parameter attributes,
 * and turns them into a SerialPort through CreatePort. Because the class is abstract, instances
 * come from TypeAccessor. Every property change also raises a change notice for Description, whose
 * text comes from ToString.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc
{
	/// <summary>
	/// Конфигурация порта Rs232
	/// </summary>
	[XmlType(AnonymousType = true)]
	public abstract class Rs232Configuration : ConfigurationInstance
	{
		///<summary>
		///Номер COM-порта
		///</summary>
		[Parameter(0)]
		public abstract Int32 ComPortNumber { get; set; }

		[Parameter(9600)]
		public abstract Int32 BaudRate { get; set; }

		[Parameter(Parity.None)]
		public abstract Parity Parity { get; set; }

		[Parameter(8)]
		public abstract Int32 DataBits { get; set; }

		[Parameter(StopBits.One)]
		public abstract StopBits StopBits { get; set; }

		[Parameter(Handshake.None)]
		public abstract Handshake Handshake { get; set; }

		public abstract bool RtsEnable { get; set; }

		public abstract bool DtrEnable { get; set; }

		/// <summary>
		/// Создает новый экземпляр.
		/// </summary>
		/// <returns>Экземпляр.</returns>
		public static Rs232Configuration CreateInstance() {
			return TypeAccessor.CreateInstance<Rs232Configuration>();
		}

		protected override void OnPropertyChanged(string propertyName) {
			base.OnPropertyChanged(propertyName);
			// Description is derived from the other settings, so listeners get a second notice to
			// refresh it after any property change.
			base.OnPropertyChanged("Description");
		}

		[XmlIgnore]
		public string Description {
			get { return ToString(); } set { }
		}

		public override string ToString() {
			// Handshake, RTS and DTR are left out; with defaults and port 3 this gives "COM3
			// 9600,None,8,One".
			return string.Format("COM{0} {1},{2},{3},{4}",
			                     ComPortNumber,
			                     BaudRate,
			                     Parity,
			                     DataBits,
			                     StopBits);
		}

		public SerialPort CreatePort() {
			// The port is only constructed here, not opened; its name uses the same "COM" prefix
			// as ToString.
			return new SerialPort(string.Format("COM{0}", ComPortNumber), BaudRate, Parity, DataBits, StopBits) {
				Handshake = Handshake, 
				DtrEnable = DtrEnable,
				RtsEnable = RtsEnable
			};
		}
	}
}
