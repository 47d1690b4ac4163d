/*
 * Acts as a custom type descriptor over a list of permission views, so a property-editing control
 * sees one property per permission instead of reflecting over a real type. The constructor wraps
 * each view in a PermissionAsProperty, and GetProperties returns these whatever attribute filter
 * is passed. The other members report no attributes, converter, editor, events or default member.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using BLToolkit.EditableObjects;
using AAASecurity.Configuration.UI;
using AAASecurity.Authorization;

namespace AAASecurity.Configuration.UI
{
	/// <summary>
	/// Summary description for PermissionDescriptor.
	/// </summary>
	internal class PermissionDescriptor : ICustomTypeDescriptor
	{
		private PermissionAsProperty[] _permissions;

		public PermissionDescriptor ( List<PermissionView> permissions )
		{
			_permissions = new PermissionAsProperty[permissions.Count];
			for ( int i = 0; i < permissions.Count; i++ )
			{
				_permissions[i] = new PermissionAsProperty( permissions[i] );
			}
		}

		public AttributeCollection GetAttributes()
		{
			return null;
		}

		public string GetClassName()
		{
			return "";
		}

		public string GetComponentName()
		{
			return "";
		}

		public TypeConverter GetConverter()
		{
			return null;
		}

		public EventDescriptor GetDefaultEvent()
		{
			return null;
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return null;
		}

		public object GetEditor(Type editorBaseType)
		{
			return null;
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return GetEvents();
		}

		public EventDescriptorCollection GetEvents()
		{
			return new EventDescriptorCollection(null);
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			return GetProperties();
		}

		public PropertyDescriptorCollection GetProperties()
		{
			return new PropertyDescriptorCollection(_permissions);
		}

		/// <summary>
		/// The descriptor itself is given as owner; its accessors ignore the component they
		/// receive, so any owner object works.
		/// </summary>
		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return pd;
		}
	}
}
