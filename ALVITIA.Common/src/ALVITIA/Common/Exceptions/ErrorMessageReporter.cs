using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALVITIA.Common.Log;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Сохраняет сообщение об ошибке в журнал ошибок вместе со сведениями зарегистрированных источников
    /// </summary>
    public class ErrorMessageReporter
    {
        /// <summary>
        /// Источники, сведения которых добавляются к каждому отчёту (изменять под блокировкой вызывающего)
        /// </summary>
        public static readonly List<IReportPartSource> RegistredSources = new List<IReportPartSource>();

        private readonly string _message;
        private readonly object _source;

        public ErrorMessageReporter(string message, object source, bool isTerminating, bool silent)
        {
            _message = message;
            _source = source;
            IsTerminating = isTerminating;
            Silent = silent;
        }

        public bool IsTerminating { get; private set; }

        /// <summary>
        /// Отчёт сохраняется без участия пользователя
        /// </summary>
        public bool Silent { get; private set; }

        public void Save()
        {
            using (var logger = new SimpleLogger())
            {
                logger.ToLog(_source ?? this, IsTerminating ? "Terminating" : "Save", _message + GetReportParts());
            }
        }

        /// <summary>
        /// Сведения зарегистрированных источников, каждый под своим названием
        /// </summary>
        internal static string GetReportParts()
        {
            var sb = new StringBuilder();
            foreach (var source in RegistredSources.ToList())
                sb.AppendLine().Append(source.ReportPartSourceName).Append(": ").Append(source.GetReportPart());
            return sb.ToString();
        }
    }
}
