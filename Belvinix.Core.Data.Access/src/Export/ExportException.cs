using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Belvinix.Common.Export;

namespace Belvinix.Core.Data.Access.Export
{
    /// <summary>
    /// Ошибка при экспорте
    /// </summary>
    [Serializable]
    public class ExportException : Exception
    {
        /// <summary>
        /// .ctor
        /// </summary>
        public ExportException()
        {
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public ExportException(string message) : base(message)
        {
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public ExportException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Сериализация
        /// </summary>
        protected ExportException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// .ctor
        /// </summary>
        public ExportException(string message, SkiExportData data, List<SkiExportData.Operation> operations, string delta) : base(message)
        {
            // Only the message goes to the base exception; the delta text is kept apart and does
            // not appear in Message or in ToString output. Null arguments are stored as given.
            this.DeltaMessage = delta;
            ExportData = data;
            // The caller's list is kept by reference, not copied, so later changes to it show
            // through Operations.
            Operations = operations;
        }

        /// <summary>
        /// Сообщение дельты
        /// </summary>
        public string DeltaMessage { get; private set; }
        
        /// <summary>
        /// Информация об файле дельты
        /// </summary>
        public SkiExportData ExportData { get; private set; }

        /// <summary>
        /// Операции
        /// </summary>
        public List<SkiExportData.Operation> Operations { get; private set; }
    }
}
