// Stand-in for BLToolkit (not served by any registry): table mapping attributes, written from their callers.
// BLToolkit.Mapping.MetadataReader turns them into linq2db mappings.
using System;

namespace BLToolkit.DataAccess
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class TableNameAttribute : Attribute
	{
		public TableNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class PrimaryKeyAttribute : Attribute
	{
	}

	/// <summary>A column the database fills (identity): not written on insert or update. On a class: the member FieldName.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class IdentityAttribute : Attribute
	{
		public string FieldName { get; set; }
	}
}
