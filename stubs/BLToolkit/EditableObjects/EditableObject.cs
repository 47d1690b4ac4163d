// Stand-in for BLToolkit (not served by any registry): the base of editable objects, written from its callers.
namespace BLToolkit.EditableObjects
{
	public abstract class EditableObject
	{
		/// <summary>Whether the object was changed since it was loaded or accepted; a class with no tracked members never is.</summary>
		public virtual bool IsDirty
		{
			get { return false; }
		}
	}
}
