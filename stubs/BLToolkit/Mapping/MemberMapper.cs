// Stand-in for BLToolkit (not served by any registry): member mappers, written from their callers.
// A [MemberMapper(typeof(X))] member is read and written through X: GetValue gives the column value of the member,
// SetValue stores a column value into it. MetadataReader maps such a member to its column through Converter.
using System;
using System.Reflection;

using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
	public partial class MemberMapper
	{
		public MemberAccessor MemberAccessor { get; private set; }
		public MappingSchema  MappingSchema  { get; private set; }

		public void Init(MappingSchema mappingSchema, MemberAccessor memberAccessor)
		{
			MappingSchema  = mappingSchema;
			MemberAccessor = memberAccessor;
		}

		public virtual object GetValue(object o)
		{
			return MemberAccessor.GetValue(o);
		}

		public virtual void SetValue(object o, object value)
		{
			MemberAccessor.SetValue(o, value);
		}

		/// <summary>The column value of a member value and back, through the member's mapper (its MemberAccessor reads and
		/// writes the value held by a Holder, so the mapper works without the object of the member).</summary>
		internal static LinqToDB.Mapping.IValueConverter Converter(MemberInfo member, Type memberMapperType)
		{
			var mapper = (MemberMapper)Activator.CreateInstance(memberMapperType, true);
			mapper.Init(MappingSchema.Default, new HolderAccessor(member));
			var type = mapper.MemberAccessor.Type;
			return (LinqToDB.Mapping.IValueConverter)typeof(MemberMapper).GetMethod("Converter", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(MemberMapper) }, null)
				.MakeGenericMethod(type).Invoke(null, new object[] { mapper });
		}

		static LinqToDB.Mapping.IValueConverter Converter<T>(MemberMapper mapper)
		{
			return new LinqToDB.Mapping.ValueConverterFunc<T, object>(
				v => mapper.GetValue(new Holder { Value = v }),
				p =>
				{
					var h = new Holder();
					mapper.SetValue(h, p is DBNull ? null : p);
					return (T)h.Value;
				},
				true);
		}

		sealed class Holder
		{
			public object Value;
		}

		sealed class HolderAccessor : MemberAccessor
		{
			public HolderAccessor(MemberInfo member) : base(TypeAccessor.GetAccessor(member.DeclaringType), member)
			{
			}

			public override object GetValue(object o)
			{
				return ((Holder)o).Value;
			}

			public override void SetValue(object o, object value)
			{
				((Holder)o).Value = value;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class MemberMapperAttribute : Attribute
	{
		public MemberMapperAttribute(Type memberMapperType)
		{
			MemberMapperType = memberMapperType;
		}

		public Type MemberMapperType { get; private set; }
	}
}
