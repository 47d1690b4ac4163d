namespace Belvinix.Core.Data.Access.Base
{
	using System.Reflection;

	using BLToolkit.Data;

	using Belvinix.Common.Misc.Db;

	/// <summary>
	/// Класс установки версии БД для сборки Belvinix.Core.Data.Access
	/// </summary>
	public class DataAccessFlag
	{
		/// <summary>
		/// Проверка версии БД в самой сборке
		/// </summary>
		/// <param name="message">
		/// Сообщение о несоответствии версий
		/// </param>
		/// <returns>
		/// true - версия соответствует, false - нет
		/// </returns>
		public static bool ValidateDbVersion(out string message)
		{
			// This overload opens its own DbManager and disposes it after the check.
			using (var dbManager = new DbManager())
			{
				return ValidateDbVersion(dbManager, out message);
			}
		}

		/// <summary>
		/// Проверка версии БД в сборке и на целевой базе данных данных
		/// </summary>
		/// <param name="db">
		/// Менеджер по работе с БД
		/// </param>
		/// <param name="message">
		/// Сообщение о несоответствии версий
		/// </param>
		/// <returns>
		/// true - версия соответствует, false - нет
		/// </returns>
		public static bool ValidateDbVersion(DbManager db, out string message)
		{
			// The expected version comes from this assembly's DatabaseVersionAttribute, so the
			// check covers the data-access assembly and not the caller's.
			return DatabaseVersionAttribute.ValidateVersion(Assembly.GetExecutingAssembly(), db, out message);
		}
	}
}
