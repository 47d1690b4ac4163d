namespace Belvinix.Core.Data.Model.Hardware
{
	using System.Collections;
	using System.Diagnostics;
	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using Belvinix.Core.Data.Model.Base;
	using DordaRex.Hardware;
	using Interfaces;

	/// <summary>
	/// Общие свойства для оборудования
	/// </summary>
	[DebuggerDisplay(@"{GetType().FullName} #{Id}, Root: {RootId}, Name: {Name}")]
	public abstract class CommunicationBase : EditableObject, IEnumerable, ISetId, ICommunicationBase, INamedEntity
	{
		/// <summary>
		/// Идентификатор порта
		/// </summary>
		[PrimaryKey]
		public abstract int Id { get; set; }

		/// <summary>
		/// Идентификатор родительского объекта
		/// </summary>
		public abstract int RootId { get; set; }

		/// <summary>
		/// Имя объекта
		/// </summary>
		public abstract string Name { get; set; }

		/// <summary>
		/// Идентификатор родительского объекта (внутреннее свойство)
		/// </summary>
		[MapIgnore]
		public abstract int InternalRootId { get; set; }

		/// <summary>
		/// The base has no children, so it yields an empty sequence. Subclasses return their child
		/// lists.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			return new System.Collections.Generic.List<CommunicationBase>().GetEnumerator();
		}
	}
}
