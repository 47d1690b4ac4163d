namespace Belvinix.Core.Data.Model.Procat.Reservation
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Linq;

    using BLToolkit.DataAccess;
    using BLToolkit.Mapping;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.DetailedStocks;

    /// <summary>
    /// Заказ на резерв
    /// </summary>
    [Uploadable]
    [TableName("ReservationOrder")]
    [MapField("ReservationOrderId", "Id")]
    [MapField("SuperAccountId", "Owner.Id")]
    [Identity(FieldName = "Id")]
    public abstract class ReservationOrder : Stock, IHasDetails<ReservationOrder, InventoryReservation>
    {
        /// <summary>
        /// Владелец
        /// </summary>
        [Association(OtherKey = "Id", ThisKey = "Owner.Id")]
        public abstract SuperAccount Owner { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        protected ReservationOrder()
        {
            // Details is created at construction and bound to this order, so the null checks below
            // guard only against later replacement.
            this.Details = new DetailsCollection
                <ReservationOrder, InventoryReservation>(this);
        }

        /// <summary>
        /// Код
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Дата регистрации
        /// </summary>
        public DateTime RegistrationDate { get; set; }

        /// <summary>
        /// Дата от
        /// </summary>
        public DateTime DateFrom { get; set; }

        /// <summary>
        /// Дата до
        /// </summary>
        public DateTime DateTo { get; set; }

        /// <summary>
        /// Детали
        /// </summary>
        public DetailsCollection<ReservationOrder, InventoryReservation> Details
        {
            get;
            private set;
        }

        /// <summary>
        /// Порядковый номер места на хранении
        /// </summary>
        public int StoragePlaceNumber { get; set; }

        /// <summary>
        /// Добавить резервирование в детали
        /// </summary>
        /// <param name="reservation">Резервирование</param>
        public void Add(InventoryReservation reservation)
        {
            this.Details.Add(reservation);
        }

        /// <summary>
        /// Был ли заказа реализован
        /// </summary>
        [MapIgnore]
        public bool IsOrderRedeemed
        {
            get
            {
                // An order without details is never redeemed or approved, which keeps StillActive
                // true for empty orders that are not expired.
                if (this.Details != null && this.Details.Count > 0)
                {
                    return this.Details.All(d => d.HasBeenRedeemed);
                }

                return false;
            }
        }

        /// <summary>
        /// Был ли заказ сформирован
        /// </summary>
        [MapIgnore]
        public bool IsOrderApproved
        {
            get
            {
                if (this.Details != null && this.Details.Count > 0)
                {
                    return this.Details.All(d => d.HasBeenApproved);
                }

                return false;
            }
        }

        /// <summary>
        /// Просрочен ли
        /// </summary>
        /// <returns>Результат проверки</returns>
        public bool IsExpired()
        {
            // Compares against local time; DateTo is taken as local time, and the order is still
            // valid at exactly DateTo.
            return DateTime.Now > this.DateTo;
        }

        /// <summary>
        /// Актуален ли
        /// </summary>
        /// <returns>Результат проверки</returns>
        public bool StillActive()
        {
            return !this.IsOrderRedeemed && !this.IsExpired();
        }
    }

    /// <summary>
    /// Коллекция заказов резервирования
    /// </summary>
    public class ReservationOrderCollection : ArrayList, ITypedList
    {
        /// <summary>
        /// Получить описатели свойств, ассоциированных со списком.
        /// </summary>
        /// <param name="listAccessors">массив элементов PropertyDescriptor</param>
        /// <returns>Список описателей свойств из объектов, представленных списком данных
        /// </returns>
        PropertyDescriptorCollection ITypedList.GetItemProperties(
            PropertyDescriptor[] listAccessors)
        {
            // When a grid drills into the Details column of an order, the item properties of the
            // reservations are returned instead of the order's.
            if (listAccessors != null && listAccessors.Length > 0
                && listAccessors[listAccessors.Length - 1].PropertyType.Equals(
                typeof(DetailsCollection<ReservationOrder, InventoryReservation>)))
            {
                return TypeDescriptor.GetProperties(typeof(InventoryReservation));
            }

            return TypeDescriptor.GetProperties(typeof(ReservationOrder));
        }

        /// <summary>
        /// Имя списка, которое нужно взять из <see cref="PropertyDescriptorCollection"/> при отображении списков данных.
        /// </summary>
        /// <param name="listAccessors">массив элементов PropertyDescriptor</param>
        /// <returns>Строковое значение, обозначающее имя списка</returns>
        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return "ReservationOrders";
        }
    }
}
