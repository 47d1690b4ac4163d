/*
 * Implements the notification service contract by writing each received export as indented XML to
 * the console. One service instance serves all calls. Both operations go through ConsoleOut, which
 * uses writer settings built once in the static constructor.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ServiceModel;

using Belvinix.Common.Export;
using Belvinix.Common.Extensibility;
using Belvinix.Common.Misc;

namespace Belvinix.Core.NotificationService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class VoidSkiNotificationService : ISkiNotificationService
	{
		private static readonly XmlWriterSettings _xmlWriterSettings;

		static VoidSkiNotificationService()
		{
			_xmlWriterSettings = new XmlWriterSettings();
			_xmlWriterSettings.Indent = true;
			_xmlWriterSettings.OmitXmlDeclaration = false;
			_xmlWriterSettings.NewLineOnAttributes = false;
		}

		public static void ConsoleOut(object source)
		{
			var x = XmlWriter.Create(Console.Out, _xmlWriterSettings);
			// The serializer is chosen by the runtime type of source, so a null source throws at
			// GetType.
			XmlSerializer s = XmlSerializerHelper.GetSerializer(source.GetType());
			s.Serialize(x, source);
			// Output is flushed before the writer is closed, so the whole document reaches the
			// console.
			x.Flush();
			x.Close();
		}

		public void OnOperation(SkiExportData operation)
		{
			ConsoleOut(operation);
		}

        public void OnBatch(SkiExportData operation)
        {
            ConsoleOut(operation);
        }
	}
}
