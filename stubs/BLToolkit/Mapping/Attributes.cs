// Stand-in for BLToolkit (not served by any registry): member mapping attributes, written from their callers.
// BLToolkit.Mapping.MetadataReader turns them into linq2db mappings.
using System;

namespace BLToolkit.Mapping
{
	/// <summary>On a member: its column name. On a class: the column (mapName) of a member of a nested object (origName, e.g. "User.Id").</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class MapFieldAttribute : Attribute
	{
		public MapFieldAttribute(string mapName)
		{
			MapName = mapName;
		}

		public MapFieldAttribute(string mapName, string origName)
		{
			MapName  = mapName;
			OrigName = origName;
		}

		public string MapName  { get; private set; }
		public string OrigName { get; private set; }

		/// <summary>The column that tells the classes of an InheritanceMapping apart.</summary>
		public bool IsInheritanceDiscriminator { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class MapIgnoreAttribute : Attribute
	{
		public MapIgnoreAttribute() : this(true)
		{
		}

		/// <summary>MapIgnore(false): the member is mapped after all.</summary>
		public MapIgnoreAttribute(bool ignore)
		{
			Ignore = ignore;
		}

		public bool Ignore { get; private set; }
	}

	/// <summary>The column may hold NULL (read as the member type's default).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class NullableAttribute : Attribute
	{
	}
}
