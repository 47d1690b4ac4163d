using System.Linq;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract partial class LookupInterfaceAccessor
	{
		/// <summary>
		/// Проверяет и корректирует структуру категорий (справочников типов - категорий) для дерева диалога копирования
		/// </summary>
		public void RepairCategory(DbManager db)
		{
			var stocks = (from itf in db.GetTable<LookupInterface>() select itf.LookupType).Distinct().ToArray()
				.Where(s =>
				{
					var type = MapDictionary.BltObjectType(s);
					return type != null && typeof(Category).IsAssignableFrom(type);
				})
				.ToArray();
			RepairAll(db, stocks);
		}
	}
}
