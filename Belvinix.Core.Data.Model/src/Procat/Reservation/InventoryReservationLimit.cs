/*
 * Models a reservation limit as a Stock row in the InventoryReservationLimit table, tying a
 * ProcatCategory to a size, display name and remaining amount. CreateInstance only attaches a
 * category to a limit the caller already holds, and ToString renders all of these fields as one
 * bracketed line.
 */
namespace Belvinix.Core.Data.Model.Procat.Reservation
{
    using System.Globalization;
    using System.Text;

    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;

    using Belvinix.Common;
    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Лимит резервирования
    /// </summary>
    [TableName("InventoryReservationLimit")]
    [MapField("InventoryReservationLimitId", "Id")]
    [MapField("ProcatCategoryId", "ProcatCategory.Id")]
    [Identity(FieldName = "Id")]
    public abstract class InventoryReservationLimit : Stock
    {
        /// <summary>
        /// Категория запасов
        /// </summary>
        [Relation("ProcatCategoryId", "ProcatCategoryId")]
        [Association(ThisKey = "ProcatCategory.Id", OtherKey = "Id")]
        public abstract ProcatCategory ProcatCategory { get; set; }

        /// <summary>
        /// Размер запасов
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Ожидаемое отображаемое имя запаса/группы запасов в складе
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Оставшееся количество
        /// </summary>
        public decimal RemainingAmount { get; set; }

        /// <summary>
        /// Создать или вернуть лимит
        /// </summary>
        /// <param name="limit">Лимит</param>
        /// <param name="category">Категория</param>
        /// <returns>Лимит</returns>
        public static InventoryReservationLimit CreateInstance(
            InventoryReservationLimit limit,
            ProcatCategory category)
        {
            // The given object is changed in place and returned as is, so the caller must already
            // have an instance; nothing new is built here.
            limit.ProcatCategory = category;

            return limit;
        }

        /// <summary>
        /// Строковое представление
        /// </summary>
        /// <returns>Как описано в родительском методе</returns>
        public override string ToString()
        {
            // ProcatCategory must be set first, since its Id is read below. For Id 7, category 3,
            // Size M, DisplayName Skis and RemainingAmount 2.5 the result is [Id = 7,
            // ProcatCategoryId = 3, Size = M, DisplayName = Skis, RemainingAmount = 2.5].
            var result = new StringBuilder(128);
            result.Append("[Id = ");
            result.Append(this.Id.ToString(CultureInfo.CurrentCulture));
            result.Append(", ProcatCategoryId = ");
            result.Append(this.ProcatCategory.Id.ToString(CultureInfo.CurrentCulture));
            result.Append(", Size = ");
            result.Append(this.Size);
            result.Append(", DisplayName = ");
            result.Append(this.DisplayName);
            result.Append(", RemainingAmount = ");
            // Current-culture formatting makes the decimal separator follow the machine's
            // settings, so 2.5 may print as 2,5.
            result.Append(this.RemainingAmount.ToString(CultureInfo.CurrentCulture));
            result.Append(']');

            return result.ToString();
        }

        /// <summary>
        /// конструктор
        /// </summary>
        protected InventoryReservationLimit()
        {
        }
    }
}
