/*
 * Attribute that stores a comment string given to its constructor and returns it through the
 * read-only Comment property.
 */
using System;

namespace Belvinix.Common.Misc
{
    public class ApplicationCommentAttribute : Attribute
    {
        private string _comment;
        public ApplicationCommentAttribute(string comment)
        {
            _comment = comment;
        }
        public string Comment {get { return _comment; }}
    }
}
