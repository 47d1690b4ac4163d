using System;

using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;

using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Interfaces;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>Шаблон сезона (списка сеансов, которые включаются в один продаваемый <see cref="Product"/>)</summary>
    [TableName("SeasonTemplate")]
    [MapField("SeasonTemplateId", "Id")]
    [Identity(FieldName="Id")]
    public abstract class SeasonTemplate : Base.Stock, INamedEntity
    {
        #region Aggregated Objects Collections
        /// <summary>Детали шаблона</summary>
        [Relation(Destination = typeof(SeasonTemplateDetail))]
        public abstract EditableList<SeasonTemplateDetail> Details { get; set; }
        #endregion

        /// <summary>Имя шаблона</summary>
        public string Name { get; set; }

        /// <summary>Описание</summary>
        public string Description { get; set; }

        /// <summary>Создает новый шаблон</summary>
        public static SeasonTemplate Create(string name, string description)
        {
            var result = CreateInstance<SeasonTemplate>();
            result.Name = name;
            result.Description = description;

            return result;
        }

        /// <summary>Добавить в шаблон еще один сеанс</summary>
        /// <param name="activitySchedule">Сеанс</param>
        /// <param name="isDefault">Включить в продажу без заявки</param>
        /// <exception cref="ArgumentNullException"><paramref name="activitySchedule"/> равен <see langword="null" />.</exception>
        public void AddActivitySchedule(ActivitySchedule activitySchedule, bool isDefault = false)
        {
            if (activitySchedule == null)
                throw new ArgumentNullException("activitySchedule");

            // SeasonTemplateId is copied from the current Id, so a template that is not yet saved
            // gives the detail an unsaved Id. A schedule can be added more than once.
            Details.Add(
                new SeasonTemplateDetail
                    {
                        ActivityScheduleId = activitySchedule.Id,
                        SeasonTemplateId = Id,
                        IsDefault = isDefault
                    });
        }
    }
}
