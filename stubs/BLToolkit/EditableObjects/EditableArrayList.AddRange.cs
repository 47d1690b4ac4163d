// Stand-in for BLToolkit (not served by any registry): EditableArrayList.AddRange with trackChanges, written from its
// callers (006 accessors that fill a loaded list without marking the items as new).
using System.Collections;

namespace BLToolkit.EditableObjects
{
	public partial class EditableArrayList
	{
		public void AddRange(ICollection c, bool trackChanges)
		{
			var track = TrackChanges;
			TrackChanges = trackChanges;
			try
			{
				AddRange(c);
			}
			finally
			{
				TrackChanges = track;
			}
		}
	}
}
