using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Персональная информация.
	/// </summary>
	public abstract class PersonalInfoAccessor : StockDataAccess<PersonalInfo, PersonalInfoAccessor>
	{
		#region методы (public)

		/// <summary>
		/// Возвращает все персональные данные.
		/// </summary>
		/// <param name="vip">True - возвращать только персональные данные VIP клиентов, False - только остальных</param>
		public List<PersonalInfo> SelectAll(bool vip)
		{
			return this.Exec<List<PersonalInfo>, bool>(SelectAll, vip);
		}

		/// <summary>
		/// Возвращает все персональные данные.
		/// </summary>
		/// <param name="db">Менеджер БД</param>
		/// <param name="vip">True - возвращать только персональные данные VIP клиентов, False - только остальных</param>
		public List<PersonalInfo> SelectAll(DbManager db, bool vip)
		{
			return db.GetTable<PersonalInfo>().Where(@_ => @_.IsVip == vip).ToList();
		}

        /// <summary>
        /// Saving details for a client that already has a record overwrites that record instead of
        /// adding a second one. Each master account keeps exactly one details record.
        /// </summary>
        public override int Insert(DbManager db, PersonalInfo newObj)
        {
            var saId = newObj.SuperAccountId;

            // Zero means no client is set. Without a master account there is nothing for the new
            // record to link to.
            if (saId == 0)
            {
                throw new System.InvalidOperationException("Не задан клиент");
            }

            System.Func<int> insertFunc = delegate()
            {
                var saQuery = db.GetTable<SuperAccount>().Where(@_ => @_.Id == saId);
                //Обновить ссылку на ПД, если есть, иначе добавить новый ПД и ссылку на него
                var persInfoId = saQuery.Select(@_ => @_.PersonalInfoId).First();
                if (persInfoId != 0)
                {
                    newObj.Id = persInfoId;
                    return Update(db, newObj);
                }
                else
                {
                    // Uses the base insert because calling Insert here would recurse into this
                    // override. The account link is written after the insert so that newObj.Id
                    // already holds the new key.
                    var id = BaseInsert(db, newObj);
                    saQuery
                        .Set(@_ => @_.PersonalInfoId, newObj.Id)
                        .Update();
                    return id;
                }
            };

            // Linking the account and saving the record share one transaction, so either both
            // happen or neither does.
            return this.InternalTransaction(db, insertFunc);
        }

        //Этот метод нужен в том случае, когда Insert() переопределен, и мы хотим позвать базовую
        //реализацию Insert(), но не хотим, чтобы наследники его переопределяли
        private int BaseInsert(DbManager db, PersonalInfo newObj)
        {
            return base.Insert(db, newObj);
        }

        public override int Update(DbManager db, PersonalInfo obj)
        {
            // Update needs an existing row, because the current owner is read by Id.
            if (obj.IsNotCommitted)
            {
                throw new System.ArgumentException("Is not committed", "obj");
            }

            // Bound before the lambda so the transaction calls the base Update and not this
            // override again.
            var baseFunc = new System.Func<DbManager, PersonalInfo, int>(base.Update);

            // Order matters: the old master account is read and unlinked first, then the row is
            // saved, then the new master account is linked. This leaves at most one account
            // pointing at the record.
            System.Func<int> updateFunc = delegate()
            {
                //Сначала обновим ссылки на данные ПД, если надо
                var oldSaId = db.GetTable<PersonalInfo>()
                    .Where(@_ => @_.Id == obj.Id)
                    .Select(@_ => @_.SuperAccountId)
                    .First();

                //Старая суперучетка
                if (oldSaId != obj.SuperAccountId)
                {
                    db.GetTable<SuperAccount>()
                        .Where(@_ => @_.Id == oldSaId)
                        .Set(@_ => @_.PersonalInfoId, (int?) null)
                        .Update();
                }

                int id = baseFunc(db, obj);

                //Новая суперучетка
                db.GetTable<SuperAccount>()
                    .Where(sa => sa.Id == obj.SuperAccountId)
                    .Set(sa => sa.PersonalInfoId, obj.Id)
                    .Update();

                return id;
            };

            return this.InternalTransaction(db, updateFunc);
        }

        /// <summary>
        /// Clears every master account that points at this record before the row is deleted. This
        /// is done here rather than by the database rule so that the SuperAccount objects change
        /// too and cached accounts do not keep a stale reference.
        /// </summary>
        public override int Delete(DbManager db, PersonalInfo obj)
        {
            var baseFunc = new System.Func<DbManager, PersonalInfo, int>(base.Delete);

            System.Func<int> deleteFunc = delegate()
            {
                //Установим в SuperAccount PersonalInfoId = null.
                //Во внешних ключах в таблице SuperAccount на поле PersonalInfoId навешено
                //ON DELETE SET NULL, но это работает только на уровне СУБД, нам нужно также
                //изменить свойство в обьекте SuperAccount (иначе кэш изменится не будет), 
                //поэтому не будем использовать ON DELETE SET NULL, а будем
                //устанавливать это свойство тут (в слое доступа к данным) в транзакции
                db.GetTable<SuperAccount>()
                    .Where(@_ => @_.PersonalInfoId == obj.Id)
                    .Set(@_ => @_.PersonalInfoId, (int?) null)
                    .Update();

                return baseFunc(db, obj);
            };

            return this.InternalTransaction(db, deleteFunc);
        }

        public override System.Collections.IList SelectLookup(DbManager db)
        {
            // The lookup list holds only VIP clients' records.
            return SelectAll(db, true);
        }
        #endregion

    }
}
