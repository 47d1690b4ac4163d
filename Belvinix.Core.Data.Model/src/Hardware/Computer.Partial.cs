namespace Belvinix.Core.Data.Model.Hardware
{
	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using BLToolkit.TypeBuilder;
	using DordaRex.Hardware;
	using Properties;

	[TableName("Computer")]
	[MapField("ComputerId", "Id")]
	public abstract class Computer : CommunicationBase, IComputer
	{
		/// <summary>
		/// Порт для TCP мониторинга состояния server-side 
		/// </summary>
		[Parameter(43210)]
		public abstract int MonitoringPort { get; set; }

		/// <summary>
		/// Порты, открытые данным компьютером
		/// </summary>
		public abstract EditableList<ICommunicationPort> Ports { get; }

		/// <summary>
		/// Идентификатор родительского объекта
		/// </summary>
		[MapIgnore]
		public override int RootId
		{
			// A computer is the root of the hardware tree, so its parent id is always 0 and
			// assignments are ignored.
			get { return 0; }
			set { }
		}

		/// <summary>
		/// Enumerator
		/// </summary>
		public override System.Collections.IEnumerator GetEnumerator()
		{
			// Enumerating a computer walks its ports.
			return Ports.GetEnumerator();
		}

        /// <summary>
        /// Создать новый экземпляр объекта
        /// </summary>
        public new static Computer CreateInstance()
        {
            return TypeAccessor.CreateInstance<Computer>();
        }

		/// <summary>
		/// This is a new array snapshot per call.
		/// </summary>
		ICommunicationPort[] IComputer.Ports => Ports.ToArray();
	}
}
