using System;
using System.Data;
using System.Linq;
using System.Text;
using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Common.Misc {
    /// <summary>
    /// Класс со всякими полезными функциями полезными при работе с отчетами
    /// </summary>
    public static class ReportsHelper {
        private const string UseTimeField = "UseTime";

        /// <summary>
        /// Добавляет колонку в заданный DataTable и выставляет значение 
        /// колонки для всех строк получая данные из выбранны значений каждой строки
        /// </summary>
        /// <typeparam name="T">Тип колонки</typeparam>
        /// <param name="dt"><see cref="DataTable"/> в который необходимо добавить колонку</param>
        /// <param name="columnName">Наименование колонки</param>
        /// <param name="getValue">Функция получающая значение из строки</param>
        /// <returns>Измененный переданный <see cref="DataTable"/></returns>
        /// <exception cref="ArgumentException">Если таблица уже содержит колонку с заданным названием</exception>
        public static DataTable AddColumn<T>(this DataTable dt, string columnName, Func<DataRow, T> getValue) {
            if (dt.Columns.Contains(columnName)) {
                throw new ArgumentException(columnName);
            }

            // The column must be new; values are filled for rows already present, and rows added
            // later get no value from getValue.
            dt.Columns.Add(columnName, typeof(T));

            foreach (DataRow dataRow in dt.Rows) {
                dataRow[columnName] = getValue(dataRow);
            }

            return dt;
        }

        /// <summary>
        /// Добавляет колонку с временем, которое прошло между заданными колонками
        /// </summary>
        /// <param name="dt"><see cref="DataTable"/> в котором нужно выполнить операцию</param>
        /// <param name="getTimeName">Название колонки с временем, которое нужно вычесть из времени возврата</param>
        /// <param name="returnFildName">Название колонки с временем возврата</param>
        /// <returns>Измененный переданный <see cref="DataTable"/> с колонкой со значение прошедшего времени</returns>
        /// <exception cref="System.InvalidOperationException">Если таблица уже содержит колондку для использования</exception>
        public static DataTable AddUseTime(this DataTable dt, string getTimeName, string returnFildName) {
            if (!dt.Columns.Contains(getTimeName)) {
                throw new ArgumentException(getTimeName);
            }

            if (!dt.Columns.Contains(returnFildName)) {
                throw new ArgumentException(returnFildName);
            }

            // The result column has a fixed name, so a table can get the usage time only once.
            if (dt.Columns.Contains(UseTimeField)) {
                throw new InvalidOperationException(UseTimeField);
            }

            dt.Columns.Add(UseTimeField, typeof(string));

            DataColumn useTimeColumn = dt.Columns[UseTimeField];
            DataColumn returnColumn = dt.Columns[returnFildName];
            DataColumn getTimeColumn = dt.Columns[getTimeName];

            // Rows where either time is DBNull or null are skipped and keep a DBNull in UseTime;
            // the casts below assume the remaining values are DateTime.
            foreach (DataRow dataRow in dt.Rows.Cast<DataRow>()
                .Where(row => !(row[returnColumn] is DBNull) && !(row[getTimeColumn] is DBNull) && row[returnFildName] != null && row[getTimeName] != null)) {
                // Both times are cut to whole minutes before subtracting, so 10:05:50 to 10:07:10
                // gives 2 minutes rather than 1 minute 20 seconds.
                dataRow[useTimeColumn] =
                    (((DateTime)dataRow[returnColumn]).Truncate(TimeSpan.TicksPerMinute)
                     - ((DateTime)dataRow[getTimeColumn]).Truncate(TimeSpan.TicksPerMinute))
                    .GetUserFriendlyDurationValue();
            }

            return dt;
        }


        /// <summary>
        /// Добавляет колонку с временем, которое прошло между колонками 
        /// GiveOutTime и ReturnTime (возвращвет UseTime)
        /// </summary>
        /// <param name="dt"><see cref="DataTable"/> в котором нужно выполнить операцию</param>
        /// <returns>Измененный переданный <see cref="DataTable"/> с колонкой со значение прошедшего времени</returns>
        /// <exception cref="System.InvalidOperationException">Если таблица уже содержит колондку для использования</exception>
        public static DataTable AddUseTime(this DataTable dt) {
            return AddUseTime(dt, "GiveOutTime", "ReturnTime");
        }

        /// <summary>
        /// Получить "красивое" строку выражающую промезуток времени
        /// </summary>
        /// <param name="timeSpan">промезуток времени</param>
        /// <returns>"красивое" строку выражающую промезуток времени.</returns>
        public static string GetUserFriendlyDurationValue(this TimeSpan timeSpan) {
            return GetUserFriendlyDurationValue(timeSpan, CommonResources.ReportsHelper_GetUserFriendlyDurationValue_Days, CommonResources.ReportsHelper_GetUserFriendlyDurationValue_Hours, CommonResources.ReportsHelper_GetUserFriendlyDurationValue_Minutes);
        }

        /// <summary>
        /// Получить "красивое" строку выражающую промезуток времени
        /// </summary>
        /// <param name="timeSpan">промезуток времени</param>
        /// <param name="day">Формат дней</param>
        /// <param name="hour">Формат часов</param>
        /// <param name="minutes">Формат минут</param>
        /// <returns>"красивое" строку выражающую промезуток времени.</returns>
        public static string GetUserFriendlyDurationValue(this TimeSpan timeSpan, string day, string hour, string minutes) {
            var sb = new StringBuilder();
            if (timeSpan.Days != 0) {
                sb.AppendFormat(day, timeSpan.Days);
                sb.Append(" ");
            }

            if (timeSpan.Hours != 0) {
                sb.AppendFormat(hour, timeSpan.Hours);
                sb.Append(" ");
            }

            if (timeSpan.Minutes != 0) {
                sb.AppendFormat(minutes, timeSpan.Minutes);
                sb.Append(" ");
            }

            // A zero span (or one under a minute) would leave the builder empty; this writes "0
            // minutes" in the minutes format instead, so the result is never blank.
            if (sb.Length == 0) {
                sb.AppendFormat(minutes, timeSpan.Minutes);
                sb.Append(" ");
            }

            // Every appended part ends with a space, so dropping the last character removes only
            // that trailing separator; the zero-duration branch guarantees the builder is never
            // empty here.
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Получить "красивое" строку выражающую промезуток времени
        /// </summary>
        /// <param name="minutes">промезуток времени в минутах</param>
        public static string GetUserFriendlyDurationValue(int minutes) {
            return GetUserFriendlyDurationValue(TimeSpan.FromMinutes(minutes));
        }

        /// <summary>
        /// Получить "красивое" строку выражающую промезуток времени
        /// </summary>
        /// <param name="minutes">промезуток времени в минутах</param>
        public static string GetUserFriendlyDurationValue(decimal minutes) {
            // The decimal is converted to double before building the span, so fractional minutes
            // are kept but only whole minutes are shown.
            return GetUserFriendlyDurationValue(TimeSpan.FromMinutes((double)minutes));
        }

        /// <summary>
        /// Подготавливает строку для вывода:
        /// разделяет строку на строки с максимальным размером lineLength,
        /// разбивает слова переносами (только по пробелу)
        /// и разделяет строки заданным разделителем string newLine
        /// </summary>
        /// <param name="text">Текст для разделения на строки нужной ширины</param>
        /// <param name="newLine">Разделитель</param>
        /// <param name="lineLength">Длина строки</param>
        public static string SplitText(string text, string newLine, int lineLength) {
            var result = new StringBuilder(text.Length);

            // Empty segments are dropped, so blank lines in the input do not survive, and every
            // kept line, wrapped or not, ends with newLine.
            string[] strings = text.Split(new[] { newLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in strings) {

                // Short lines are copied as is, keeping their repeated spaces; only longer lines
                // are rebuilt word by word with single spaces.
                if (s.Length <= lineLength) {
                    result.Append(s)
                        .Append(newLine);
                    continue;
                }

                int currentLineLength = 0;
                string[] words = s.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string word in words) {
                    int length = word.Length;
                    // Wraps before a word only when the line already holds text, so a single word
                    // longer than lineLength is placed on its own line without being cut.
                    if (currentLineLength > 0 && currentLineLength + length + 1 > lineLength) {
                        result.Append(newLine);
                        currentLineLength = 0;
                    }
                    if (currentLineLength > 0)
                        result.Append(" ");

                    result.Append(word);

                    // The separating space is counted here with the word; the "+ 1" in the wrap test
                    // covers the next one. With lineLength 10, "abcd efgh" gives 4 + 1 + 4 = 9 and fits.
                    currentLineLength += (currentLineLength > 0 ? 1 : 0) + length;
                }
                result.Append(newLine);
            }
            return result.ToString();
        }

    }
}
