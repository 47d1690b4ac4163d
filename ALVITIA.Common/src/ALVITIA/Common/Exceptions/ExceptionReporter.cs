/*
 * Writes one exception report through a SimpleLogger that is created for this call and disposed
 * right after the write. The entry is attributed to the description's Source, or to the reporter
 * itself when Source is null.
 */
using System;
using ALVITIA.Common.Log;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Сохраняет отчёт об исключении в журнал ошибок
    /// </summary>
    public class ExceptionReporter
    {
        private readonly ExceptionDescription _description;

        public ExceptionReporter(Exception exception)
            : this(new ExceptionDescription(null, exception, false, false), true)
        {
        }

        public ExceptionReporter(ExceptionDescription description, bool silent)
        {
            _description = description;
            Silent = silent;
        }

        /// <summary>
        /// Отчёт сохраняется без участия пользователя
        /// </summary>
        public bool Silent { get; private set; }

        public void Save()
        {
            using (var logger = new SimpleLogger())
            {
                // Logged under "Terminating" or "Save"; report parts are appended to the exception
                // text.
                logger.ToLog(_description.Source ?? this, _description.IsTerminating ? "Terminating" : "Save", _description.Exception + ErrorMessageReporter.GetReportParts());
            }
        }
    }
}
