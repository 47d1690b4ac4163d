/*
 * Holds one subject's permission on one secured object while it is edited, keeping the value it
 * was created with next to the current one.
 */
using System;
using AAASecurity;
using BLToolkit.EditableObjects;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for PermissionView.
	/// </summary>
	internal class PermissionView : EditableObject
	{
		private SecuritySubject _subject;
		private SecurityObject _object;
		private AuthorizationManager.Permission _permission;
		private AuthorizationManager.Permission _originalPermission;

		public PermissionView( SecurityObject so, SecuritySubject ss, AuthorizationManager.Permission permission)
		{
			_subject = ss;
			_object = so;
			_permission = permission;
			_originalPermission = permission;
		}

		public AuthorizationManager.Permission State
		{
			get{ return _permission; }
			set	{ _permission = value; }
		}

		public string PermissionName
		{
			get{ return _object.Name; }
		}

		public SecurityObject Object
		{
			get{ return _object; }
		}

		public SecuritySubject Subject
		{
			get{ return _subject;}
		}

		/// <summary>
		/// Dirty only means State differs from the constructor value; setting it back to the
		/// original clears it, and no other field counts.
		/// </summary>
		public override bool IsDirty
		{
			get{ return  !( _permission == _originalPermission); }
		}
	}
}
