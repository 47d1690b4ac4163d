using System;
using System.Collections.Generic;
using System.Text;
using BLToolkit.Mapping;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.PlaceSelection;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>Представленние о месте используемое в построении схемы при объединении</summary>
    [TableName("PlaceScheme")]
    [MapField("PlaceSchemeId", "Id")]
    [MapField("PlaceId", "Place.Id")]
    [Identity(FieldName = "Id")]
    public abstract class SchemeObjectStock : Stock
    {
        /// <summary>Тип объекта для визуализации</summary>
        public SchemeObjectType SchemeObjectType { get; set; }

        /// <summary>Ссылка на объект места</summary>
        [Relation(Destination = typeof(Place))]
        public Place Place { get; set; }

        /// <summary>Подпись к объекту на схеме</summary>
        public string IdLabel { get; set; }

        /// <summary>Слой объекта на схеме</summary>
        public int Layer { get; set; }

        /// <summary>Ссылка на родительский объект, обязательно <see cref="SchemeObjectStock"/></summary>
        [ParentKey]
        public int? ParentPlaceSchemeId { get; set; }

        /// <summary>Родительский объект</summary>
        public SchemeObjectStock Parent { get; set; }

        /// <summary>Список дочерних объектов</summary>
        [MapIgnore]
        public List<SchemeObjectStock> Childs { get; set; }

        /// <summary>Значение</summary>
        public string Value { get; set; }

        /// <summary>Добавление дочернего объекта</summary>
        /// <param name="child">Дочерний объект</param>
        /// <exception cref="ArgumentNullException"><paramref name="child"/> равен <see langword="null" />.</exception>
        public void AddChild(SchemeObjectStock child)
        {
            if (child == null)
                throw new ArgumentNullException("child");

            // Only the in-memory Parent is set here; ParentPlaceSchemeId is left as it is.
            child.Parent = this;

            // Childs is created on first use, so code that reads it may find null on a node
            // without children.
            if (Childs == null)
                Childs = new List<SchemeObjectStock>();

            Childs.Add(child);
        }
        /// <summary>Возвращает строку для логирования</summary>
        public string ToStringLog()
        {
            var result = new StringBuilder();
            // Null IdLabel or Value appears as empty text, because string concatenation does not
            // throw on null.
            result.Append("Id : " + Id + "; IdLabel : " + IdLabel + "; Value : " + Value + "; Layer : " + Layer);
            return result.ToString();
        }
    }
}
