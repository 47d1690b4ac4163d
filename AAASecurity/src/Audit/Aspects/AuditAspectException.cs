/*
 * Exception raised when an audit attribute names a parameter that the audited method does not
 * have.
 */
using System;

namespace AAASecurity.Audit.Aspects
{
    [Serializable]
    public class AuditAspectException : Exception
    {
        public AuditAspectException(string message)
            : base(message)
        {

        }
    }
}
