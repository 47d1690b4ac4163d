/*
 * Defines a reservation that groups activity booking details. Add links each detail back to the
 * reserve. ExpirationTime falls back to the earliest PreBookedTill among pre-booked or active
 * details when no explicit date is set. Status derives an overall state from IsActive and the
 * detail statuses. Phone is normalized on assignment, Clone copies the details through Add, and
 * CreateReserve builds an active reserve from contact data.
 */
using System;
using System.Linq;

using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    #region Abstract Base Entity PlaceReserve
    /// <summary>Абстрактный класс, представляющий сущность "бронирование места"</summary>
    [Serializable]
    [TableName("PlaceReserve")]
    [MapField("PlaceReserveId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class PlaceReserve : Stock
    {
        #region Aggregated Objects Collections

        ///<summary>Деталки бронирования</summary>
        [Association(CanBeNull = true, ThisKey = "Id", OtherKey = "PlaceReserve.Id")]
        [Relation(Destination = typeof(ActivityBookingInfo))]
        public EditableList<ActivityBookingInfo> ActivityBookingInfos;
        #endregion
        /// <summary>
        /// Holds the phone as returned by normalization, not the raw input.
        /// </summary>
        private string _phone;
        
        #region Constructors
        /// <summary>Конструктор</summary>
        protected PlaceReserve()
        {
            // Created here so that Add, Status and ExpirationTime never meet a null list.
            ActivityBookingInfos = new EditableList<ActivityBookingInfo>();
        }
        #endregion
        /// <summary>E-mail пользователя</summary>
        public string Email { get; set; }

        /// <summary>Номер телефона пользователя</summary>
        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                // Stores the result of TryNormalizePhone with region "RU", so the getter returns
                // that form.
                _phone = StockHelper.TryNormalizePhone(value, "RU");
            }
        }
        
        /// <summary>Описание</summary>
        public string Description { get; set; }

        /// <summary>АС, который привёл покупателя к нам</summary>
        public int? ExternalSellerId { get; set; }

        /// <summary>Явная дата, до которой можно выкупить билет</summary>
        public DateTime? ExplicitExpirationTime { get; set; }

        /// <summary> Время до которого можно выкупить бронирование</summary>
        [MapIgnore]
        public DateTime? ExpirationTime 
        {
            get
            {
                // An explicit date wins. Otherwise LINQ Min skips null dates and returns null for
                // none; for example, an Active detail until 10:00 and a PreBooked one until 09:00
                // give 09:00, and details with other statuses are skipped.
                return ExplicitExpirationTime
                    ?? ActivityBookingInfos
                        .Where(a => a.BookingStatus == ActivityBookingInfoStatus.PreBooked || a.BookingStatus == ActivityBookingInfoStatus.Active)
                        .Select(a => a.PreBookedTill)
                        .Min();
            }
            set
            {
                // Only the explicit date is written, so assigning null restores the computed
                // fallback.
                ExplicitExpirationTime = value;
            }
        }

        /// <summary>Временная метка</summary>
        public DateTime? ReserveTime { get; set; }

        #region Methods
        /// <summary>Добавляет в список бронирований новый <see cref="ActivityBookingInfo"/></summary>
        /// <param name="abi">Активити букинг инфо</param>
        public void Add(ActivityBookingInfo abi)
        {
            if (abi == null)
                throw new ArgumentNullException("abi");

            // The back-reference is set before adding, so every listed detail points at this
            // reserve.
            abi.PlaceReserve = this;
            ActivityBookingInfos.Add(abi);
        }

        /// <summary>Вычисляет статус пакетной брони</summary>
        [MapIgnore]
        public PlaceReserveStatus Status
        {
            get
            {
                var result = PlaceReserveStatus.Active;
              
                // An inactive reserve is Archived whatever its details say.
                if (!IsActive)
                {
                    result = PlaceReserveStatus.Archived;
                }
                else
                {
                    var activeStatus = false;
                    var preBookedStatus = false;
                    var areExpired = false;

                    foreach (var ff in ActivityBookingInfos)
                    {
                        // Собираем статусы деталей бронирования
                        switch (ff.BookingStatus)
                        {
                            case ActivityBookingInfoStatus.Active:
                                activeStatus = true;
                                break;
                            case ActivityBookingInfoStatus.PreBooked:
                                preBookedStatus = true;
                                break;
                        }
                        if (ff.PreBookedTill != null)
                        {
                            // The flag is reassigned for each detail that has a date, so it ends
                            // up reflecting the last such detail in list order.
                            areExpired = (ff.PreBookedTill.Value < DateTimeExtensions.Now);
                        }
                    }

                    if (activeStatus)
                    {
                        // Active together with PreBooked gives Mixed, and Active alone gives
                        // Booked.
                        result = preBookedStatus ? PlaceReserveStatus.Mixed : PlaceReserveStatus.Booked;
                    }
                    else if (!preBookedStatus && areExpired)
                    {
                        // This is reached only when there are neither active nor pre-booked
                        // details. An inactive reserve or any other combination stays Active.
                        result = PlaceReserveStatus.Expired;
                    }
                }

                return result;
            }
        }

        /// <summary>Возвращает или устанавливает флаг архива бронирования.</summary>
        [Parameter(true)]
        public bool IsActive { get; set; }
        #endregion
        /// <summary>Получает строковое представление объекта класса.</summary>
        public override string ToString()
        {
            return base.ToString();
        }

        public override Stock Clone()
        {
            // After the base copy, each detail is cloned and attached through Add, so the copies
            // point to the new reserve. If the cast fails, details are not copied.
            var result = base.Clone();
            var casted = result as PlaceReserve;
            if (casted != null)
            {
                foreach (var i in ActivityBookingInfos)
                {
                    var el = i.Clone() as ActivityBookingInfo;
                    casted.Add(el);
                }
            }

            return result;
        }

        public static PlaceReserve CreateReserve(DateTime reserveTime, string email, string phone, string description)
        {
            var reserve = CreateInstance<PlaceReserve>();
            reserve.Email = email;
            // The assignment goes through the normalizing Phone setter.
            reserve.Phone = phone;
            reserve.ReserveTime = reserveTime;
            reserve.Description = description;
            // New reserves start active, so Status is computed from their details rather than
            // returned as Archived.
            reserve.IsActive = true;

            return reserve;
        }
    }
    #endregion
}
