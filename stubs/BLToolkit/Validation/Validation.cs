// Stand-in for BLToolkit (not served by any registry): member validation attributes, written from their callers.
using System;

using BLToolkit.Reflection;

namespace BLToolkit.Validation
{
	public class ValidationContext
	{
		public object         Object         { get; set; }
		public MemberAccessor MemberAccessor { get; set; }

		public object Value
		{
			get { return MemberAccessor.GetValue(Object); }
		}

		public bool IsValueNull
		{
			get { return Value == null; }
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public abstract class ValidatorBaseAttribute : Attribute
	{
		public abstract bool IsValid(ValidationContext context);

		public virtual string GetErrorMessage(ValidationContext context)
		{
			return string.Format("'{0}' is not valid.", context.MemberAccessor.Name);
		}
	}
}
