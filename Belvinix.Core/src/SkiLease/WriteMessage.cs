using System;
using System.Text.RegularExpressions;

namespace Belvinix.Core.SkiLease
{
	/// <summary>
	/// Builds business-logic messages for the client; every method returns a new message or null
	/// and never modifies the one passed in.
	/// </summary>
	public class WriteMessage
	{
		/// <summary>
		/// Представляет виды действия с сообщением бизнес логики.
		/// </summary>
		public enum MsgActions
		{
			/// <summary>
			/// Заменить актуальное сообщения новым сообщением.
			/// </summary>
			Set,
			/// <summary>
			/// Добавление нового сообщение к существующему.
			/// </summary>
			Append,
			/// <summary>
			/// Очистить сообщение и установить в NULL.
			/// </summary>
			Clear
		}

        /// <summary>
        /// Matches numbered placeholders with a single digit, optionally with a format part, such
        /// as "{0}" or "{1:N2}"; "{10}" is not matched.
        /// </summary>
        private static readonly Regex BracesRegex = new Regex(@"{\d(:[^{}]+)?}", RegexOptions.Compiled);

		/// <summary>
		/// Добавление ошибки вызванной исключением.
		/// </summary>
		/// <param name="messagePrefix">Префикс сообщения</param>
		/// <param name="ex">Исключение</param>
		/// <param name="oldStore">Существующий экземпляр сообщения</param>
		/// <param name="action">Действие с сообщение</param>
		/// <returns>Легенда клиентской части</returns>
		public static MainLogicMessage MakeActionError(string messagePrefix, Exception ex, MainLogicMessage oldStore, MsgActions action)
		{
			// ex must not be null; its Message is read directly.
			string msg = string.Format("{0}: {1}", messagePrefix, ex.Message);
			return MakeAction(msg, MainLogicMessage.MessageTypes.Error, oldStore, action);
		}

		/// <summary>
		/// Добавление сообщения.
		/// </summary>
		/// <param name="message">Новое сообщение</param>
		/// <param name="messageType">Тип сообщения</param>
		/// <param name="oldStore">Существующий экземпляр сообщения</param>
		/// <param name="action">Действие с сообщение</param>
		/// <returns>Легенда клиентской части</returns>
		public static MainLogicMessage MakeAction(string message, MainLogicMessage.MessageTypes messageType, MainLogicMessage oldStore, MsgActions action)
		{
			MainLogicMessage result;
			switch (action)
			{
				case MsgActions.Set:
					result = new MainLogicMessage(message, messageType);
					break;
				case MsgActions.Clear:
					result = null;
					break;
				case MsgActions.Append:

					var oldMsg = oldStore;
					if (null == oldMsg)
						result = MakeAction(message, messageType, null, MsgActions.Set);
					else
					{
						// The combined message keeps the more severe type, assuming higher enum
						// values mean higher severity, e.g. appending an Error to a Warning yields
						// an Error.
						var targetMessageType = (MainLogicMessage.MessageTypes)Math.Max((int)oldMsg.MessageType, (int)messageType);

						string targetMessage;
						string newMessage = message;
						// Empty parts are skipped so that appending never produces a leading or
						// trailing blank line.
						if (string.IsNullOrEmpty(oldMsg.Message))
							targetMessage = newMessage;
						else
						{
							if (string.IsNullOrEmpty(newMessage))
								targetMessage = oldMsg.Message;
							else
								targetMessage = oldMsg.Message + Environment.NewLine + newMessage;
						}

						result = new MainLogicMessage(targetMessage, targetMessageType);
					}
					break;
				default:
					throw new NotSupportedException(string.Format("Действие \"{0}\" не поддерживается", action));
			}

			return result;
		}

		/// <summary>
		/// Добавление сообщения.
		/// </summary>
		/// <param name="fmt">Формат сообщения</param>
		/// <param name="arg1">Аргумент в формате сообщения</param>
		/// <param name="arg2">Аргумент в формате сообщения</param>
		/// <param name="messageType">Тип сообщения</param>
		/// <param name="oldStore">Существующий экземпляр сообщения</param>
		/// <param name="action">Действие с сообщение</param>
		/// <returns>Легенда клиентской части</returns>
		public static MainLogicMessage MakeAction(string fmt, object arg1, object arg2, MainLogicMessage.MessageTypes messageType, MainLogicMessage oldStore, MsgActions action)
		{
			var msg = GetString(fmt, arg1, arg2);
			return MakeAction(msg, messageType, oldStore, action);
		}

		private static string GetString(string fmt, object arg1, object arg2)
		{
			if (string.IsNullOrEmpty(fmt))
				return fmt;

			// The count is the highest placeholder index plus one, so "{0} {0}" counts as 1 and
			// "{1}" counts as 2.
			int count = GetNumberOfBraces(fmt);

			string msg;
			switch (count)
			{
				case 0:
					msg = fmt;
					break;
				case 1:
					msg = string.Format(fmt, arg1);
					break;
				case 2:
					msg = string.Format(fmt, arg1, arg2);
					break;
				// Placeholder indexes above 1 are rejected because only two arguments can be
				// supplied.
				default:
					throw new NotSupportedException("В строке форматирования не может быть более двух аргументов. Строка: " + fmt);
			}

			return msg;
		}

		private static int GetNumberOfBraces(string str)
		{
            var matches = BracesRegex.Matches(str);
			int max = -1;
			foreach (Match m in matches)
				max = Math.Max(max, m.Value[1] - '0');
			return max + 1;
		}
	}
}
