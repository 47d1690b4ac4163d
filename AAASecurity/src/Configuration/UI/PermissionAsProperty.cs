/*
 * Presents one PermissionView as an editable property: its name is the secured object's name, its
 * category is that object's group, and reads and writes go straight to the view's State. The
 * component argument is ignored throughout, so each descriptor stays bound to the single view it
 * was built with.
 */
using System;
using System.ComponentModel;
using ALVITIA.Common.Caption;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for PermissionAsProperty.
	/// </summary>
	internal class PermissionAsProperty : PropertyDescriptor
	{
		private PermissionView _permission;
		/// <summary>
		/// Shows and parses permission values through localized captions rather than raw enum
		/// names.
		/// </summary>
		private readonly LocalizedEnumConverter _converter = new LocalizedEnumConverter(typeof(AuthorizationManager.Permission));

		public PermissionAsProperty( PermissionView permission ) :
			base(permission.PermissionName, new Attribute[]{})
		{
			_permission = permission;
		}

		public override bool CanResetValue(object component)
		{
			return true;
		}

		public override Type ComponentType
		{
			get
			{
				return typeof(PermissionView);
			}
		}

		public override object GetValue(object component)
		{
			return _permission.State;
		}

		public override bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return typeof(AuthorizationManager.Permission);
			}
		}

		public override void ResetValue(object component)
		{
			// Reset goes to Unspecified, not back to the value the view started with.
			_permission.State = AuthorizationManager.Permission.Unspecified;
		}

		public override void SetValue(object component, object value)
		{
			_permission.State = (AuthorizationManager.Permission)value;
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}

		public override TypeConverter Converter
		{
			get
			{
				return _converter;
			}
		}

		public override string Category
		{
			get
			{
				return _permission.Object.Group;
			}
		}
	}
}
