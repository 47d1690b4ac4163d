using System;
using System.Text;
using ALVITIA.Common.Exceptions;

namespace Belvinix.Core.SkiLease
{
	/// <summary>
	/// Вспомогательный класс, предоставляющий статические методы для работы с сообщениями вызванными исключениями.
	/// </summary>
	public class WriteExceptionMessage
	{
		/// <summary>
		/// Добавляет сообщение вызванное исключением к уже существующему
		/// </summary>
		/// <param name="fault">Исключение</param>
		/// <param name="targetStore">Существующий экземпляр сообщения</param>
		/// <param name="action">Добавление к существующим или замена</param>
		/// <returns>Легенда клиентской части</returns>
		public static MainLogicMessage MakeAction(Exception fault, MainLogicMessage targetStore, WriteMessage.MsgActions action)
		{
			// The exception text is converted before logging, so a failure while saving the report
			// cannot lose the client message.
			targetStore = WriteMessage.MakeAction(MakeMsg(fault), MainLogicMessage.MessageTypes.Error, targetStore, action);

			// Сохранить в лог
			SaveReportToErrorLog(fault);

			return targetStore;
		}

		/// <summary>
		/// Создает строку сообщения из исключения.
		/// </summary>
		/// <param name="fault">Исключение</param>
		/// <returns>Строка сообщения</returns>
		private static string MakeMsg(Exception fault)
		{
			string result;
			if (null == fault)
				result = "Нет отчёта об ошибке";
			else
			{
				var sb = new StringBuilder();
				Exception ex = fault;
				while (null != ex)
				{
					// Reflection wraps the real error in TargetInvocationException, whose own
					// message adds nothing; a '*' marks the wrapper in the chain.
					if (ex is System.Reflection.TargetInvocationException)
						sb.Append('*');
					else
						sb.Append(ex.Message);
					ex = ex.InnerException;
					// Separator is added only between links, e.g. outer "A" with inner "B" gives
					// "A + B".
					if (null != ex)
						sb.Append(" + ");
				}

				result = sb.ToString();
			}
			return result;
		}

		/// <summary>
		/// Сохраняет в лог файл.
		/// </summary>
		/// <param name="fault">Исключение</param>
		private static void SaveReportToErrorLog(Exception fault)
		{
			if (null != fault)
			{
				// Failures while saving the report are swallowed so that logging never replaces
				// the original error shown to the client.
				try
				{
					var er = new ExceptionReporter(fault);
					er.Save();
				}
				catch (System.Exception) { }
			}
		}
	}
}
