using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AAASecurity.Audit;
using AAASecurity.Authorization;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Properties;
using Belvinix.Core.SkiKassir;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Контроллер для работы с залоговым хранением карт
    /// </summary>
    public static class StoredPledgeController
    {
        /// <summary>
        /// наименьший номер ячейки (начальное значение по умолчанию)
        /// </summary>
        public static int Min = 1;
        /// <summary>
        /// наибольший номер ячейки (начальное значение по умолчанию)
        /// </summary>
        public static int Max =  9999;

        /// <summary>
        /// Максимально допустимое (корректное) значение ячейки
        /// </summary>
        public static readonly int MaxAvailable = 9999;
        /// <summary>
        /// Минимально допустимое (корректное) значение ячейки
        /// </summary>
        public static readonly int MinAvailable = 1;

        /// <summary>
        /// Вернуть залоговое хранение
        /// </summary>
        /// <param name="owner">карта, которая сдает хранение</param>
        /// <param name="min">Диапазон ячеек от</param>
        /// <param name="max">Диапазон ячеек до</param>
        /// <returns>Объект, который обвзан покрывать залоговое хранение</returns>
        public static StoredPledge Register(SuperAccount owner, int min, int max)
        {
            using (DbManager db = new DbManager())
            {
                return Register(db, owner, min, max);
            }
        }
        /// <summary>
        /// Вернуть залоговое хранение
        /// </summary>
        /// <param name="db">Текущий менеджер транзакций</param>
        /// <param name="owner">карта, которая сдает хранение</param>
        /// <param name="min">Диапазон ячеек от</param>
        /// <param name="max">Диапазон ячеек до</param>
        /// <returns>Объект, который обвзан покрывать залоговое хранение</returns>
        public static StoredPledge Register(DbManager db, SuperAccount owner, int min, int max)
        {
            // Both checks run before any database work, so a bad range or a card that cannot take
            // storage fails without opening a transaction.
            AssertMinMax(min, max);
            AssertClient(owner);
            StoredPledge result = new StoredPledge();
            StoredPledgeAccessor access = DataAccessor<StoredPledge, StoredPledgeAccessor>.CreateInstance(db);

            // GetActive opens its own DbManager, so this check runs outside the caller's
            // transaction and sees only committed rows.
            StoredPledge sp = GetActive(owner);
            if (sp != null)
                throw new ControllerException(Resources.StoredPledgeController_Register_AlreadyTakenIn + sp.CellNumber.ToString("n0"));
            // Only begin and commit a transaction when the caller has not already opened one;
            // otherwise the caller's transaction owns commit and rollback.
            bool singleTransaction = db.Transaction == null;
            try
            {
                if (singleTransaction)
                    access.BeginTransaction();
                // GetNumber picks a free cell within min..max inclusive; null means every cell in
                // that range is taken.
                int? cellNum= access.GetNumber(db, min,max);
                if (!cellNum.HasValue)
                    throw new ControllerException(Resources.StoredPledgeController_Register_NoFreePlacies);
                result.CellNumber = cellNum.Value ;
                result.IsActive = true;
                result.SuperAccountId = owner.Id;
                result.GetTime = DateTimeExtensions.Now;
                result.GetUserId = GetCurrentUserId();
                // The identity returned by the insert is written back so the returned object can
                // be updated later by Return.
                result.StoredPledgeId = Convert.ToInt32(db.InsertWithIdentity(result));
                if (singleTransaction)
                    access.CommitTransaction();
                // Audit runs after commit, so an audit failure lands in the catch below and
                // attempts a rollback of an already committed transaction.
                Audit(string.Format(Resources.StoredPledgeController_Register_AuditGiven, owner.ClientFriendlyName, owner.Id, result.CellNumber), db);
            }
            catch (ControllerException)
            {
                if (singleTransaction)
                    access.RollbackTransaction();
                throw;
            }
            catch (Exception x)
            {
                if (singleTransaction)
                    access.RollbackTransaction();
                throw new ControllerException(x.Message, x);
            }
            return result;
        }

        static void Audit(string message, DbManager db)
        {
            // Without an authorized user no audit event is written at all.
            if (!AuthorizationManager.IsAuthorized)
                return;
            AAASecurity.Audit.Audit.Event ev = new AAASecurity.Audit.Audit.Event(message);
            AAASecurity.Audit.Audit.AddEvent(ev, db);
        }

        static StoredPledge GetStoredPledge(DbManager db, SuperAccount owner)
        {
            // Only the first active storage of the owner is taken; the register check is meant to
            // keep at most one active per owner.
            return db.GetTable<StoredPledge>().FirstOrDefault(_ => _.SuperAccountId == owner.Id && _.IsActive);
        }

        /// <summary>
        /// Вернуть выданное залоговое хранение
        /// </summary>
        /// <param name="owner">Объект, имеющей ограниченное залоговое хранение</param>
        /// <param name="min">Диапазон ячеек от</param>
        /// <param name="max">Диапазон ячеек до</param>
        /// <returns> Обслуживаемый объект </returns>
        public static StoredPledge Return(SuperAccount owner, int min, int max)
        {
            using (DbManager db = new DbManager())
            {
                return Return(db, owner, min, max);
            }
        }

        /// <summary>
        /// Вернуть выданное залоговое хранение
        /// </summary>
        /// ///<param name="db">Текущий менеджер транзакций</param>
        /// <param name="owner">Объект, имеющей ограниченное залоговое хранение</param>
        /// <param name="min">Диапазон ячеек от</param>
        /// <param name="max">Диапазон ячеек до</param>
        /// <returns>Обслуживаемый объект </returns>
        public static StoredPledge Return(DbManager db, SuperAccount owner, int min, int max)
        {
            AssertMinMax(min, max);
            AssertClient(owner);
            StoredPledge sp = GetStoredPledge(db, owner);
            if (sp == null || !sp.IsActive)
                throw new ControllerException(Resources.StoredPledgeController_Return_NotTaken);
            // A storage can only be returned at a service point whose cell range covers its cell,
            // e.g. cell 150 with range 1..100 is refused.
            if (sp.CellNumber < min || sp.CellNumber > max)
                throw new ControllerException(string.Format(Resources.StoredPledgeController_Return_WorkingWithPlaceNotAllowded, sp.CellNumber, min, max));

            // Return is blocked while any inventory item is still held with a positive amount.
            List<AccountStock> acc = owner.AccountStocks.Where(i => i is InventoryBase && i.Amount > 0).ToList();
            if (acc.Count > 0)
            {
                StringBuilder sb = new StringBuilder(acc.Count * 20);
                foreach (AccountStock accountStock in acc)
                {
                    sb.AppendFormat(Resources.StoredPledgeController_Return_InventoryNotReturnedPosition, accountStock.Name, accountStock.Amount);
                }
                // Drops the last character of the joined list, which assumes the position format
                // ends in a one-character separator.
                sb.Remove(sb.Length - 1, 1);
                throw new ControllerException(Resources.StoredPledgeController_Return_InventoryNotReturned + sb);
            }

            // Open booking spans also block the return, so a client cannot leave with a service
            // still running.
            List<Tuple<DateTime, string>> bookings = Cashier.GetOpenSpans(db, owner);
            if (bookings.Count > 0)
                throw new ControllerException(Cashier.GetOpenBookingsMessage(bookings));

            Money m = owner.FindFirst<Money>();

            // A negative money balance blocks the return; zero or no money stock at all is
            // allowed.
            if (m != null && m.Amount < 0)
                throw new ControllerException(string.Format(Resources.StoredPledgeController_Return_MoneyLesThenZeroe, m.Amount));
            try
            {
                sp.IsActive = false;
                sp.ReturnTime = DateTimeExtensions.Now;
                sp.ReturnUserId = GetCurrentUserId();
                db.Update(sp);
                Audit(string.Format(Resources.StoredPledgeController_Return_Audit, owner.ClientFriendlyName, owner.Id, sp.CellNumber), db);
            }
            catch (Exception x)
            {
                // On failure the in-memory object is reset to have no return data, while IsActive
                // stays false.
                sp.IsActive = false;
                sp.ReturnTime = null;
                sp.ReturnUserId = null;
                throw new ControllerException(x.Message, x);
            }
            return sp;
        }

        static int? GetCurrentUserId()
        {
            // Null is stored as the operator when no one is authorized.
            return AuthorizationManager.IsAuthorized &&
                   AuthorizationManager.Instance.User != null
                       ? AuthorizationManager.Instance.User.Id : (int?)null;
        }

        /// <summary>
        /// Определяет, есть ли у данного объекта Хранение
        /// </summary>
        /// <param name="owner">Владелец хранения</param>
        /// <returns>true if has stored pledge</returns>
        public static bool IsGot(SuperAccount owner)
        {
            using (DbManager db = new DbManager())
            {
                StoredPledge sp = GetStoredPledge(db, owner);
                return sp != null && sp.IsActive;
            }
        }

        /// <summary>
        /// Получить активное хранение
        /// </summary>
        /// <param name="owner">Владелец хранения</param>
        /// <returns>Объект типа StoredPledge или null</returns>
        public static StoredPledge GetActive(SuperAccount owner)
        {
            using (DbManager db = new DbManager())
            {
                StoredPledge sp = GetStoredPledge(db, owner);
                if (sp != null && sp.IsActive)
                    return sp;
                return null;
            }
        }

        /// <summary>
        /// Вернуть номер ячейки, в который хранится карта 
        /// </summary>
        /// <param name="owner">Объект, имеющей ограниченное залоговое хранение</param>
        /// <returns>0 - ничего не хранится, а так номер ячейки</returns>
        public static int GetCellNumber(SuperAccount owner)
        {
            StoredPledge sp = GetActive(owner);
            if (sp != null)
                return sp.CellNumber;
            // Zero is the "nothing stored" value; it is never a valid cell because MinAvailable is
            // 1.
            return 0;
        }

        private static void AssertClient(SuperAccount owner)
        {
            // Cards without a real owner id, not in working state, or discount cards cannot take
            // storage.
            if (owner.Id <= 0 || !owner.IsOperatable)
                throw new ControllerException("Карта не принадлежит клиенту");
            if (owner.DiscountCard)
                throw new ControllerException(Resources.DiscountCard);
        }

        private static void AssertMinMax(int min, int max)
        {
            // Both bounds must lie in MinAvailable..MaxAvailable and min must not exceed max; min
            // equal to max is a one-cell range.
            if (min < MinAvailable || min > MaxAvailable || max < MinAvailable || max > MaxAvailable || min > max)
                throw new ControllerException(string.Format("Неверный диапазон ячеек c {0:n0} по {1:n0} допустимо c {2:n0} по {3:n0}", min, max, MinAvailable, MaxAvailable));
        }

    }
}
