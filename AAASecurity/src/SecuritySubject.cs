/*
 * Maps rows of the SecSubject table to objects for BLToolkit, with instances built through
 * SecuritySubjectFactory. Two subjects count as equal when their names match after trimming and
 * ignoring case under the invariant culture, whatever their Id. The hash code and both operators
 * follow that same rule.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace AAASecurity
{
    [ObjectFactory(typeof(SecuritySubjectFactory))]
    [TableName(@"SecSubject")]
    public class SecuritySubject
    {
        public SecuritySubject()
        {
            // Name starts empty, so Equals and GetHashCode, which call Trim, work on a new
            // instance.
            Name = string.Empty;
        }

        [MapField("SubjectID"), PrimaryKey, Identity]
        public int Id { get; set; }
        
        [MapField("Name")]
        public string Name { get; set; }

        [MapField("IsEmbedded")]
        public bool IsEmbedded { get; set; }

        public bool IsGroup { get; set; }

        [Nullable]
        public bool Blocked { get; set; }

        public override bool Equals(object o)
        {
            if (o == null || GetType() != o.GetType()) return false;
            SecuritySubject otherSubject = (SecuritySubject) o;
            // For example, " Admins" equals "admins".
            return String.Equals(Name.Trim(), otherSubject.Name.Trim(),
                StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same trimming and comparer as Equals, so equal subjects hash alike.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name.Trim());
        }

        public static bool operator ==(SecuritySubject ss1, SecuritySubject ss2)
        {
            if (Object.ReferenceEquals(ss1, ss2))
            {
                // Ссылочное равенство
                return true;
            }
            // Casting to object makes this a reference check and avoids calling this operator
            // again recursively.
            if ((Object) ss1 == null || (Object) ss2 == null)
            {
                return false;
            }
            return ss1.Equals(ss2);
        }

        public static bool operator !=(SecuritySubject ss1, SecuritySubject ss2)
        {
            return !(ss1 == ss2);
        }
    }
}
