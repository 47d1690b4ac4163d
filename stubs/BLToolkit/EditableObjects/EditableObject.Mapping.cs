// Stand-in for BLToolkit (not served by any registry): the mapping hooks of editable objects (BeginMapping/EndMapping,
// IsInMapping) and member-wise change tracking, written from their callers.
using System.Linq;
using System.Reflection;

using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
	/// <summary>An object told when a mapping into or out of it begins and ends.</summary>
	public interface ISupportMapping
	{
		void BeginMapping(InitContext initContext);
		void EndMapping(InitContext initContext);
	}
}

namespace BLToolkit.EditableObjects
{
	public abstract partial class EditableObject : ISupportMapping
	{
		[System.NonSerialized] bool _isInMapping;

		/// <summary>Whether the object is being filled by a mapping (between BeginMapping and EndMapping).</summary>
		public bool IsInMapping
		{
			get { return _isInMapping; }
		}

		protected void SetIsInMapping(bool isInMapping)
		{
			_isInMapping = isInMapping;
		}

		public virtual void BeginMapping(InitContext initContext)
		{
			_isInMapping = true;
		}

		/// <summary>The values just mapped into the object are its original values.</summary>
		public virtual void EndMapping(InitContext initContext)
		{
			if (initContext.IsDestination)
				AcceptChanges();
			_isInMapping = false;
		}

		public virtual void RejectMemberChanges(string memberName)
		{
			object orig;
			if (Original.TryGetValue(memberName, out orig))
			{
				GetType().GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(this, orig, null);
				Original.Remove(memberName);
			}
		}

		/// <summary>The tracked members changed since the last AcceptChanges.</summary>
		public virtual PropertyInfo[] GetDirtyMembers()
		{
			return TrackedMembers.Where(p => IsDirtyMember(p.Name)).ToArray();
		}
	}
}
