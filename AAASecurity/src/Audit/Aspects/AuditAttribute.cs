/*
 * Marks a method or property for auditing: it binds the audit aspect to the member and carries the
 * message, the names of arguments to insert, and the event type and importance. The two shorter
 * constructors audit after the call, and the third lets the caller choose the interception point.
 * Type defaults to User and importance to Normal, and both can be set as named attribute
 * arguments.
 */
using System;

using BLToolkit.Aspects;

namespace AAASecurity.Audit.Aspects
{
    /// <summary>
    /// Implements event auditing
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AuditAttribute : InterceptorAttribute
    {
        /// <param name="message">Event Message</param>
        public AuditAttribute(string message)
            : this(InterceptType.AfterCall, message, new string[] { })
        {
        }

        /// <param name="message">Event Message</param>
        /// <param name="params">Parameters include in the event message. Inferior parameter is set to a plus sign through "."</param>
        public AuditAttribute(string message, params string[] @params)
            : this(InterceptType.AfterCall, message, @params)
        {
        }

        /// <summary>
        /// Passing through the base interceptor attribute makes BLToolkit attach the audit aspect
        /// to the marked member at the given interception point.
        /// </summary>
        public AuditAttribute(InterceptType interceptType, string message, params string[] @params)
            : base(typeof(AuditAspect), interceptType)
        {
            _message = message;
            // clone ref. params array
            if (@params != null)
            {
                // The names are copied, so later changes to the caller's array do not change what
                // the aspect reads. A null array becomes an empty one, so the aspect's length
                // check needs no null test.
                _params = new string[@params.Length];
                @params.CopyTo(_params, 0);
            }
            else
            {
                _params = new string[0];
            }
        }

        #region public properties

        public string Message
        {
            get { return _message; }
        }

        public string[] Params
        {
            get { return _params; }
        }

        private Audit.Event.Type _eventType = Audit.Event.Type.User;

        public Audit.Event.Type EventType
        {
            get { return _eventType; }
            set { _eventType = value; }
        }

        private Audit.Event.Importance _eventImportance = Audit.Event.Importance.Normal;

        public Audit.Event.Importance EventImportance
        {
            get { return _eventImportance; }
            set { _eventImportance = value; }
        }

        #endregion

        #region private fields

        /// <summary>
        /// The message with parameters. If you do not specify parameters, the message will be normal ASCII string
        /// If you specify parameters, then there will be available all formating options, as in the Framework method string.Format
        /// </summary>
        private readonly string _message;

        /// <summary>
        /// Parameters that are inserted in the message.
        /// </summary>
        private readonly string[] _params;

        #endregion
    }
}
