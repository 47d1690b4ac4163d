using System.Collections.Generic;

using BLToolkit.Aspects;
using BLToolkit.Data;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Agreements;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Объект доступа к таблице типов договоров
    /// </summary>
    public abstract class AgreementTypeAccessor : StockDataAccess<AgreementType, AgreementTypeAccessor>
    {
        /// <summary>
        /// Добавляет новую запись в таблицу типов договоров
        /// </summary>
        /// <param name="db">менеджер подключения к базе</param>
        /// <param name="newObj">новая запись в таблицу типов договоров для вставки</param>
        /// <returns>Количество обработанных записей</returns>
        [ClearCache]
        public override int Insert(DbManager db, AgreementType newObj)
        {
            // The key comes from the database through AutoIncrQuery rather than the base insert;
            // the class-level [ClearCache] drops cached lists and lookups so SelectAll will see
            // the new entry.
            int count = new AutoIncrQuery<AgreementType>().Insert(db, newObj);
            // Marks the freshly inserted object as unchanged, so a later save does not treat it as
            // still modified and send it again.
            newObj.AcceptChanges();
            return count;
        }

        /// <summary>
        /// Обновляет запись в таблице типов договоров
        /// </summary>
        /// <param name="db">менеджер подключения к базе</param>
        /// <param name="obj">данные для обновления записи в таблице типов договоров</param>
        /// <returns>Количество обработанных записей</returns>
        [ClearCache]
        public override int Update(DbManager db, AgreementType obj)
        {
            // Overridden only to carry [ClearCache]; without it, cached SelectAll and SelectByKey
            // results would keep returning the old values.
            return base.Update(db, obj);
        }

        /// <summary>
        /// Удаляет запись в таблице типов договоров
        /// </summary>
        /// <param name="db">менеджер подключения к базе</param>
        /// <param name="obj">объект данные для удаления записи в таблице типов договоров</param>
        /// <returns>Количество обработанных записей</returns>
        [ClearCache]
        public override int Delete(DbManager db, AgreementType obj)
        {
            // As with Update, the override exists for [ClearCache], so a deleted type does not
            // linger in cached results.
            return base.Delete(db, obj);
        }

        /// <summary>
        /// Получает список записей таблицы типов договоров
        /// </summary>
        /// <param name="db">текущее подключение к базе данных</param>
        /// <returns>Список типов договоров</returns>
        [Cache]
        public override List<AgreementType> SelectAll(DbManager db)
        {
            return base.SelectAll(db);
        }

        /// <summary>
        /// Получает запись из таблицы типов договоров по идентификатору
        /// </summary>
        /// <param name="db">текущее подключение к базе данных</param>
        /// <param name="id">идентификатор записи типа договора</param>
        /// <returns>Тип договора</returns>
        [Cache]
        public override AgreementType SelectByKey(DbManager db, int id)
        {
            // Cached per id, so a repeated lookup of the same key skips the database until any
            // change clears the cache.
            return base.SelectByKey(db, id);
        }
    }
}
