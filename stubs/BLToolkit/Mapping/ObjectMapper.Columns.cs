// Stand-in for BLToolkit (not served by any registry): the column list of an ObjectMapper for the SQL text builders
// (BLToolkit.DataAccess.SqlQueryBase), written from their callers. The columns are those of the type's linq2db mapping.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using BLToolkit.Reflection;

using LinqToDB.Mapping;

namespace BLToolkit.Mapping
{
	public partial class ObjectMapper
	{
		List<MemberMapper> _columns;

		/// <summary>The mapped columns (MemberMapper.Name is the column name).</summary>
		internal List<MemberMapper> Columns
		{
			get
			{
				if (_columns == null)
				{
					var ed = MappingSchema.Default.GetEntityDescriptor(TypeAccessor.Type);
					// one column per name (a class-level MapField and a member of the same name map one column)
					_columns = ed.Columns.GroupBy(c => c.ColumnName, StringComparer.OrdinalIgnoreCase)
						.Select(g => (MemberMapper)new ColumnMemberMapper(g.OrderBy(c => c.MemberName.IndexOf('.') >= 0 ? 1 : 0).First(), TypeAccessor)).ToList();
				}
				return _columns;
			}
		}

		public MemberMapper this[string name]
		{
			get { return this[name, false]; }
		}

		/// <summary>The column of a member (byPropertyName) or of a column name.</summary>
		public MemberMapper this[string name, bool byPropertyName]
		{
			get
			{
				return Columns.FirstOrDefault(c => string.Equals(byPropertyName ? c.MemberName : c.Name, name, StringComparison.OrdinalIgnoreCase))
					?? Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(c.MemberName, name, StringComparison.OrdinalIgnoreCase));
			}
		}

		public IEnumerator<MemberMapper> GetEnumerator()
		{
			return Columns.GetEnumerator();
		}
	}


	public partial class MemberMapper
	{
		public virtual string Name { get { return MemberAccessor.Name; } }
		public virtual string MemberName { get { return MemberAccessor.Name; } }
		internal ColumnDescriptor Column;
		MapMemberInfo _mapMemberInfo;

		public MapMemberInfo MapMemberInfo
		{
			get { return _mapMemberInfo ?? (_mapMemberInfo = new MapMemberInfo { MemberAccessor = MemberAccessor, Name = Name, MemberName = MemberName, Type = MemberAccessor.Type }); }
			internal set { _mapMemberInfo = value; }
		}
	}

	sealed class ColumnMemberMapper : MemberMapper
	{
		public ColumnMemberMapper(ColumnDescriptor column, TypeAccessor typeAccessor)
		{
			Column = column;
			var member = TypeBuilder.TypeFactory.GetOriginalType(typeAccessor.Type).GetMember(column.MemberName.Split('.')[0]).FirstOrDefault() ?? column.MemberInfo;
			Init(MappingSchema.Default, new MemberAccessor(typeAccessor, member));
		}

		public override string Name { get { return Column.ColumnName; } }
		public override string MemberName { get { return Column.MemberName; } }

		public override object GetValue(object o)
		{
			return Column.GetProviderValue(o);
		}
	}
}

namespace BLToolkit.Reflection
{
	public partial class MemberAccessor
	{
		public PropertyDescriptor PropertyDescriptor
		{
			get { return TypeDescriptor.GetProperties(MemberInfo.DeclaringType)[MemberInfo.Name]; }
		}

		public T[] GetAttributes<T>() where T : Attribute
		{
			return (T[])Attribute.GetCustomAttributes(MemberInfo, typeof(T), true);
		}
	}
}

namespace BLToolkit.Mapping
{
	public partial class MappingSchema
	{
		static readonly Reflection.MetadataProvider.MetadataProviderBase _metadataProvider = new Reflection.MetadataProvider.MetadataProviderBase();

		public Reflection.MetadataProvider.MetadataProviderBase MetadataProvider
		{
			get { return _metadataProvider; }
		}
	}
}
