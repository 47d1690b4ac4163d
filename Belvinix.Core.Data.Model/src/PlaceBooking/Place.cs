using System;
using System.Collections.Generic;
using System.Linq;

using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    #region Abstract Base Subject

    /// <summary>Абстрактный класс, представляющий сущность "место"</summary>
    [TableName("Place")]
    [MapField("PlaceId", "Id")]
    [MapField("PlaceTypeId", "PlaceType.Id")]
    [Identity(FieldName="Id")]
    public abstract class Place : Stock, INamedEntity, IEditable
    {
        #region Properties
        /// <summary>Имя</summary>
        public abstract string Name { get; set; }

        /// <summary>Ссылка на родительский объект - обязательно Place</summary>
        [ParentKey]
        public abstract int ParentId { get; set; }

        /// <summary>Количество объединяемых мест</summary>
        public abstract int Quantity { get; set; }

        /// <summary>Разрешено ли пересечение расписаний для активностей, проходящих на конкретном месте</summary>
        [Parameter(true)]
        public abstract bool AllowIntersectSchedules { get; set; }

        /// <summary>Тип места</summary>
        [Association(CanBeNull = false, ThisKey = "PlaceType.Id", OtherKey = "Id")]
        [Relation]
        [InstanceType(typeof(InstancedEditableValue<PlaceType>))]
        public abstract PlaceType PlaceType { get; set; }
        #endregion

        #region Constructors
        /// <summary>Конструктор</summary>
        protected Place() { Childs = new EditableList<Place>(); }

        /// <summary>Возвращает новый экземпляр класса <see cref="Place"/></summary>
        public static Place CreateInstance(Action<Place> init = null)
        {
            // Creates the runtime-built subclass, since Place is abstract and cannot be created
            // with new.
            var ins = CreateInstance<Place>();
            if (init != null)
                init(ins);
            return ins;
        }
        #endregion
        /// <summary>Родительское место</summary>
        public Place Parent { get; set; }

        /// <summary>Уровень элемента в общем дереве</summary>
        public int Depth { get; set; }
        #region Computed
        /// <summary>Вычисляет общее количество мест</summary>
        [MapIgnore]
        public int TotalQuantity
        {
            // A leaf reports its own Quantity; a node with children reports only the sum of its
            // leaves and ignores its own Quantity. Example: two children of 3 and 5 give 8.
            get { return Childs.Count != 0 ? Childs.Sum(place => place.TotalQuantity) : Quantity; }
        }
        /// <summary>Возвращает Id типа места</summary>
        [MapIgnore]
        public int PlaceTypeId
        {
            // A place without a type reports 0 rather than throwing.
            get { return PlaceType == null ? 0 : PlaceType.Id; }
        }

        /// <summary>Список дочерних элементов</summary>
        [MapIgnore]
        public EditableList<Place> Childs { get; set; }
        #endregion
        /// <summary>Формирует строковое представление</summary>
        public override string ToString()
        {
            return String.Format("Id = {0}, Name = {1}, Quantity = {2}", Id, Name, Quantity);
        }

        #region Helper Methods

        /// <summary>Добавляет дочерний объект в список, выставляет ссылки на родительский объект и т.д</summary>
        public void AddChild(Place child)
        {
            Contract.Requires<ArgumentNullException>(child != null, "child");

            // The link to the parent is set in memory as well as by ParentId, so the tree can be
            // walked before it is saved.
            child.Parent = this;
            // ParentId is copied from the current Id, so a parent that is not yet saved passes on
            // its unsaved Id.
            child.ParentId = Id;
            // Depth is copied when the child is added, so a later re-parenting of this node does
            // not update existing children.
            child.Depth = Depth + 1;

            Childs.Add(child);
        }

        /// <summary>Приводит иерархическую древовидную структуру к одномерному списку</summary>
        /// <returns>Дерево в виде списка</returns>
        public List<Place> TreeToList()
        {
            // The root comes first, then the children of each level, added by depth-first
            // recursion. The result is not strictly breadth-first.
            var result = new List<Place> { this };
            VisitChilds(result, this);
            return result;
        }
        #endregion
        private void VisitChilds(List<Place> result, Place place)
        {
            if (place == null)
                return;

            // All direct children are added before any grandchildren are visited.
            result.AddRange(place.Childs);
            place.Childs.ForEach(a => VisitChilds(result, a));
        }
    }
    #endregion
}
