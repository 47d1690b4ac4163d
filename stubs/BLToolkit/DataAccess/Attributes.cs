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
		public PrimaryKeyAttribute()
		{
		}

		public PrimaryKeyAttribute(int order)
		{
			Order = order;
		}

		public int Order { get; private set; }
	}

	/// <summary>The database type (and size) of a member's parameter.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
	public sealed class DbTypeAttribute : Attribute
	{
		public DbTypeAttribute(System.Data.DbType dbType)
		{
			DbType = dbType;
		}

		public DbTypeAttribute(System.Data.DbType dbType, int size)
		{
			DbType = dbType;
			Size   = size;
		}

		public System.Data.DbType DbType { get; private set; }
		public int?               Size   { get; private set; }
	}

	/// <summary>A column the database fills (identity): not written on insert or update. On a class: the member FieldName.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class IdentityAttribute : Attribute
	{
		public string FieldName { get; set; }
	}
}
