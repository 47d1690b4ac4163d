// Stand-in for BLToolkit (not served by any registry): member mappers, written from their callers.
// A [MemberMapper(typeof(X))] member is read and written through X: GetValue gives the column value of the member,
// SetValue stores a column value into it.
using System;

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
