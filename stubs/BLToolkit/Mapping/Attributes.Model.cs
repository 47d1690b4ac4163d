// Stand-in for BLToolkit (not served by any registry): the mapping, validation and list attributes that the entities
// of Belvinix.Core.Data.Model use, written from their callers. BLToolkit.Mapping.MetadataReader reads them.
using System;

namespace BLToolkit.Mapping
{
	/// <summary>A member that holds the object (or objects) of another table: ThisKey of this object equals OtherKey of the other.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class AssociationAttribute : Attribute
	{
		public AssociationAttribute()
		{
			CanBeNull = true;
		}

		public string ThisKey   { get; set; }
		public string OtherKey  { get; set; }
		public bool   CanBeNull { get; set; }
	}

	/// <summary>The class of a row of the table of an abstract base, picked by its discriminator column (MapField with
	/// IsInheritanceDiscriminator): Code is the column's value for Type.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class InheritanceMappingAttribute : Attribute
	{
		public object Code      { get; set; }
		public Type   Type      { get; set; }
		public bool   IsDefault { get; set; }
	}

	/// <summary>String column: trailing blanks are cut off when read.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class TrimmableAttribute : Attribute
	{
	}

	/// <summary>The member value stored as NULL in the column.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class NullValueAttribute : Attribute
	{
		public NullValueAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; private set; }
	}

	/// <summary>The value of a member the source does not fill (the default of the given type).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class DefaultValueAttribute : Attribute
	{
		public DefaultValueAttribute(object value)
		{
			Value = value is Type && ((Type)value).IsValueType ? Activator.CreateInstance((Type)value) : value;
		}

		public object Value { get; private set; }
	}
}

namespace BLToolkit.DataAccess
{
	/// <summary>A member that the SQL built by the accessors leaves out.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class SqlIgnoreAttribute : Attribute
	{
	}
}

namespace BLToolkit.Data.Linq
{
	/// <summary>A member of an IEnumerable type that LINQ treats as a scalar.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
	public sealed class IgnoreIEnumerableAttribute : Attribute
	{
	}
}

namespace BLToolkit.ComponentModel
{
	/// <summary>A view over an object for a grid: its properties show the Object's values.</summary>
	public interface IObjectView
	{
		object Object { get; set; }
	}
}

namespace BLToolkit.Validation
{
	public class MaxLengthAttribute : ValidatorBaseAttribute
	{
		public MaxLengthAttribute(int maxLength)
		{
			Value = maxLength;
		}

		public MaxLengthAttribute(int maxLength, string errorMessage) : this(maxLength)
		{
			ErrorMessage = errorMessage;
		}

		public int    Value        { get; private set; }
		public string ErrorMessage { get; private set; }

		public override bool IsValid(ValidationContext context)
		{
			return context.IsValueNull || context.Value.ToString().Length <= Value;
		}

		public override string GetErrorMessage(ValidationContext context)
		{
			return ErrorMessage ?? string.Format("Maximum length for '{0}' is {1}.", context.MemberAccessor.Name, Value);
		}
	}

	public class MinValueAttribute : ValidatorBaseAttribute
	{
		public MinValueAttribute(object minValue)
		{
			Value = minValue;
		}

		public object Value { get; private set; }

		public override bool IsValid(ValidationContext context)
		{
			if (context.IsValueNull)
				return true;
			var value = context.Value;
			return ((IComparable)value).CompareTo(Convert.ChangeType(Value, value.GetType())) >= 0;
		}

		public override string GetErrorMessage(ValidationContext context)
		{
			return string.Format("Minimum value for '{0}' is {1}.", context.MemberAccessor.Name, Value);
		}
	}

	public class RequiredAttribute : ValidatorBaseAttribute
	{
		public RequiredAttribute()
		{
		}

		public RequiredAttribute(string errorMessage)
		{
			ErrorMessage = errorMessage;
		}

		public string ErrorMessage { get; private set; }

		public override bool IsValid(ValidationContext context)
		{
			return !context.IsValueNull && !(context.Value is string && ((string)context.Value).Length == 0);
		}

		public override string GetErrorMessage(ValidationContext context)
		{
			return ErrorMessage ?? string.Format("'{0}' is required.", context.MemberAccessor.Name);
		}
	}
}
