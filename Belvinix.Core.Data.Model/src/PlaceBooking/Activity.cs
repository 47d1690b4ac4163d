/*
 * Defines the mapped activity entity, which forms a tree through Parent, Childs and Depth and owns
 * a list of schedule templates. Instances come from CreateInstance, which builds the generated
 * implementation of the abstract members and prepares an empty child list before the optional
 * initializer runs. AddChild keeps the parent link and the depth of a child consistent with the
 * node it is added to. AddSchedule sets the schedule's back-reference before storing it, so the
 * schedule reports this activity as its owner.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Активность
    /// </summary>
    [MapField("ActivityId", "Id")]
    [MapField("CategoryId", "Good.Id")]
    [MapField("CalendarId", "Calendar.Id")]
    [Identity(FieldName = "Id")]
    [TableName("Activity")]
    public abstract class Activity : Stock, INamedEntity
    {
        #region public

        /// <summary>
        /// Создает экземпляр 
        /// </summary>
        /// <param name="init">Инициализатор</param>
        /// <returns>Созданный экземпляр</returns>
        public static Activity CreateInstance(Action<Activity> init = null)
        {
            // The class is abstract, so the instance comes from the generic factory that supplies
            // implementations for the abstract members.
            var result = CreateInstance<Activity>();
            // Childs is a plain property rather than a generated one, so it is created here.
            // AddChild still handles a null list for instances built some other way.
            result.Childs = new EditableList<Activity>();

            // The initializer runs only after Childs exists, so it can add children straight away.
            if (init != null)
            {
                init(result);
            }
            
            return result;
        }

        /// <summary>
        /// Имя
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Активность-родитель
        /// </summary>
        public Activity Parent { get; set; }

        /// <summary>
        /// New generated instances start with a value of 5.
        /// </summary>
        [Parameter(5)]
        public abstract int ReserveMinutes { get; set; }

        public abstract int? PlaceReserveTimeLimit { get; set; }

        public abstract int? OnlineTempleateId { get; set; }

        public abstract int? ReserveTemplateId { get; set; }

        /// <summary>
        /// Глубина вложенности.
        /// </summary>
        public int Depth { get; set; }

        /// <summary>
        /// Идентификатор родителя
        /// </summary>
        [ParentKey]
        public abstract int ParentId { get; set; }

        /// <summary>
        /// Шаблоны расписания
        /// </summary>
        [Relation(Destination = typeof(ActivitySchedule))]
        public abstract EditableList<ActivitySchedule> Schedules { get; set; }

        /// <summary>
        /// Дочернии активности-
        /// </summary>
        public EditableList<Activity> Childs { get; set; }

        /// <summary>
        /// Календарь событий
        /// </summary>
        [Relation]
        [Association(ThisKey = "Calendar.Id", OtherKey = "Id", CanBeNull = true)]
        public abstract Calendar Calendar { get; set; }

        /// <summary>
        /// Категория товаров и услуг
        /// </summary>
        [InstanceType(typeof(InstancedEditableValue<Category>))]
        [Relation("CategoryId", "CategoryId")]
        [Association(ThisKey = "Good.Id", OtherKey = "Id")]
        public abstract Category Good { get; set; }

        /// <summary>
        /// This value is converted by the serialization member mapper when the row is mapped,
        /// rather than by a column-to-property copy.
        /// </summary>
        [MemberMapper(typeof(Belvinix.Common.Misc.DataAccess.SerializationMapper))]
        public abstract ActivityExtendedData ExtendedData { get; set; }

        /// <summary>
        /// Добавляет дочернюю активность
        /// </summary>
        /// <param name="child">Дочерняя активзность</param>
        public void AddChild(Activity child)
        {
            // A null child is rejected before the list is touched, so a failed call never creates
            // Childs.
            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            // The list is created on first use, so calling this on an instance whose Childs is
            // null still works.
            if (Childs == null)
            {
                Childs = new EditableList<Activity>();
            }

            Childs.Add(child);
            // Setting the back-reference here keeps Parent and Childs in step for the in-memory
            // tree.
            child.Parent = this;
            // Depth is copied at the time of the call: a root with Depth 0 gives its child 1, and
            // that child gives its own child 2. Only the added node is updated.
            child.Depth = Depth + 1;
        }
        
        /// <summary>
        /// Добавляет шаблон расписания, валидирует что данный шаблон относится к текущей активности
        /// </summary>
        /// <param name="schedule">Шаблон расписания</param>
        public void AddSchedule(ActivitySchedule schedule)
        {
            // A null schedule raises ArgumentException, not ArgumentNullException.
            if (schedule == null)
            {
                throw new ArgumentException("schedule == null");
            }
            // The back-reference is set before adding, so the stored schedule's ActivityId returns
            // this activity's Id.
            schedule.Activity = this;
            Schedules.Add(schedule);
        }
        #endregion

        /// <summary>
        /// New generated instances start with this flag set to true.
        /// </summary>
        [Parameter(true)]
        public abstract bool SellWithoutScheme { get; set; }
    }
}
