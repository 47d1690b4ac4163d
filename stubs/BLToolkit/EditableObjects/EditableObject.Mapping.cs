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
	/// <summary>An object that reports its changed members one by one.</summary>
	public interface IMemberwiseEditable
	{
		void GetDirtyMembers(PropertyInfo currentMember, System.Collections.ArrayList list);
	}

	public abstract partial class EditableObject : ISupportMapping, IMemberwiseEditable
	{
		[System.NonSerialized] bool _isInMapping;
		[System.NonSerialized] bool _noNotify;

		/// <summary>Whether PropertyChanged is raised for changed members.</summary>
		public bool NotifyChanges
		{
			get { return !_noNotify; }
			set { _noNotify = !value; }
		}

		/// <summary>Adds the changed tracked members (all, or currentMember only) to the list.</summary>
		void IMemberwiseEditable.GetDirtyMembers(PropertyInfo currentMember, System.Collections.ArrayList list)
		{
			foreach (var p in TrackedMembers.Where(p => (currentMember == null || p.Name == currentMember.Name) && Original.ContainsKey(p.Name)))
				list.Add(p);
		}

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
			var list = new System.Collections.ArrayList();
			((IMemberwiseEditable)this).GetDirtyMembers(null, list);
			return (PropertyInfo[])list.ToArray(typeof(PropertyInfo));
		}
	}
}
