namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>Детали <see cref="SeasonTemplate"/></summary>
    public class SeasonTemplateDetail
    {
        /// <summary>Идентификатор <see cref="SeasonTemplate"/></summary>
        public int SeasonTemplateId { get; set; }

        /// <summary>Идентификатор <see cref="ActivitySchedule"/></summary>
        public int ActivityScheduleId { get; set; }

        /// <summary>Включать в продажу без заявки</summary>
        public bool IsDefault { get; set; }
    }
}
