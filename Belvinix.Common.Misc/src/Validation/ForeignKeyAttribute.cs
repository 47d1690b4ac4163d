/*
 * A validator that passes only when the member value is non-null and its "Id" member holds a
 * comparable value greater than zero. It has an empty error message template.
 */
using BLToolkit.Reflection;
using BLToolkit.Validation;

namespace Belvinix.Common.Misc.Validation {

    ///<summary>
    /// Внешний ключ
    ///</summary>
    public class ForeignKeyAttribute : ValidatorBaseAttribute {

        ///<summary>
        ///Returns the validation result.
        ///</summary>
        public override bool IsValid(ValidationContext context) {
            
            if ( context.IsValueNull )
                return false;

            var accessor = TypeAccessor.GetAccessor( context.MemberAccessor.Type );
            // Id is looked up on the member's declared type and compared with a boxed int zero.
            // For example, Id 5 passes, while 0 or -1 fail.
            var value    = accessor["Id"].GetValue(context.Value) as System.IComparable;

            if(value == null)
                return false;

            return value.CompareTo(0) > 0;
        }
        

        ///<summary>
        ///Returns the default message template.
        ///</summary>
        public override string GetErrorMessage( ValidationContext context ) {
            // An empty template is returned for every failure.
            return "";
        }

    }
}
