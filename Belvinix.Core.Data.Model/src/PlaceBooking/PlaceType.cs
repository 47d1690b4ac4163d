using System;
using System.Drawing;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;

using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;

using Belvinix.Core.Data.Model.Interfaces;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    #region Abstract Base Subject

    /// <summary>Абстрактный класс, представляющий сущность "Тип места"</summary>
    [TableName("Placetype")]
    [MapField("PlaceTypeId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class PlaceType : Base.Stock, INamedEntity
    {
        #region Properties
        /// <summary>Имя</summary>
        public abstract string Name { get; set; }

        /// <summary>Имя для WEB сайта</summary>
        public abstract string NameForWeb { get; set; }

        /// <summary>Цвет для свободных мест</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color FreeColor { get; set; }

        /// <summary>Цвет для проданных мест</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color BookedColor { get; set; }

        /// <summary>Цвет для забронированных мест</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color ReservedColor { get; set; }

        /// <summary>Цвет для бронирования активного на данный момент</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color ReservedCurrentColor { get; set; }

        /// <summary>Цвет выбранного для продажи места</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color SelectedColor { get; set; }

        /// <summary>Цвет выбранного для продажи места сеанса с активным бронированием</summary>
        [MemberMapper(typeof(ColorMapper))]
        public abstract Color SelectedCurrentColor { get; set; }

        /// <summary>Безопасное имя для веб сайта, при возможности присваивания значения null или String.Empty</summary>
        [MapIgnore]
        public string SafeNameForWeb
        {
            get
            {
                // When the web name is null, empty or only whitespace, the Id is shown instead, so
                // the result is never empty.
                return !string.IsNullOrWhiteSpace(NameForWeb) ? NameForWeb : Id.ToString();
            }
        } 
        #endregion
        #endregion
    }
}
