using System;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Model.Procat
{
    /// <summary>
    /// Запись об оставленной оплате
    /// </summary>
    public class StoredPledge
    {
        /// <summary>
        /// Создает запись об оставленной оплате, устанавливая состояние записи в "Активно"
        /// </summary>
        public StoredPledge()
        {
            // New records start active; deactivation has to be set explicitly.
            IsActive = true;
        }

        /// <summary>
        /// Id записи
        /// </summary>
        [PrimaryKey]
        [Identity]
        public int StoredPledgeId
        {
            get;
            set;
        }

        /// <summary>
        /// Id аккаунта клиента, который оставил залог
        /// </summary>
        public int SuperAccountId
        {
            get;
            set;
        }

        /// <summary>
        /// Номер ячейки хранения залога
        /// </summary>
        public int CellNumber
        {
            get;
            set;
        }

        /// <summary>
        /// Значение, определяющее, активна ли запись: истина - активна, ложь - нет
        /// </summary>
        public bool IsActive
        {
            get;
            set;
        }

        /// <summary>
        /// Дата/время возврата залога на ресепшн
        /// </summary>
        public DateTime? ReturnTime
        {
            get;
            set;
        }

        /// <summary>
        /// Дата/время выдачи залога клиенту
        /// </summary>
        public DateTime? GetTime
        {
            get;
            set;
        }

        /// <summary>
        /// Id пользователя, получившего залог
        /// </summary>
        public int? GetUserId
        {
            get;
            set;
        }

        /// <summary>
        /// Id пользователя, вернувшего залог
        /// </summary>
        public int? ReturnUserId
        {
            get;
            set;
        }
    }
}
