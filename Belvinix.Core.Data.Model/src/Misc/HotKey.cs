/*
 * Describes one configurable button that binds a keyboard shortcut to a stock, identified by
 * StockId together with StockTypeId, along with a default amount, an ordering and colours stored
 * as mapped columns. Visual data without a column of its own, such as images, alignment, text
 * colour and formats, lives in the HotKeyExtendedData object, which is stored in one field through
 * SerializationMapper. The properties in the storage region only forward to that object, so it
 * must be assigned before any of them is used. The Stock property caches a loaded stock in memory
 * and refuses one whose Id differs from StockId, and IsValid applies the same check plus the stock
 * type.
 */
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Properties;

using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// Горячая кнопка.
    /// </summary>
    public abstract class HotKey : EditableObject, IStockDescriptor, ISetId
    {
        /// <summary>
        /// Идентификатор горячей кнопки.
        /// </summary>
        [PrimaryKey]
        [NonUpdatable]
        public abstract int HotKeyId { get; set; }
        
        /// <summary>
        /// Шорткат. Является битовой маской клавиш (Keys).
        /// </summary>
        public abstract int Shortcut { get; set; }

        /// <summary>
        /// Идентификатор стока с которым будет связана кнопка.
        /// </summary>
        public abstract int StockId { get; set; }

        /// <summary>
        /// Тип стока для кнопки.
        /// </summary>
        public abstract StockName StockTypeId { get; set; }

        /// <summary>
        /// Сток привязанный к кнопке.
        /// </summary>
        [MapIgnore]
        public virtual Stock Stock
        {
            get { return stock; }
            set
            {
                // Only the stock already named by StockId can be attached, so set StockId first;
                // otherwise an InvalidOperationException is thrown.
                if ( value.Id != StockId )
                    throw new InvalidOperationException ( );
                stock = value;
            }
        }

        /// <summary>
        /// Backing field for Stock; the property is MapIgnore, so loading from the database leaves
        /// it null until code assigns it.
        /// </summary>
        Stock stock;

        /// <summary>
        /// Значение по умолчанию для количества товара.
        /// </summary>
        [Parameter ( 1 )]
        public abstract decimal Amount { get; set; }

        /// <summary>
        /// Код торговой точки
        /// </summary>
        public abstract int ServicepointId { get; set; }
        
        /// <summary>
        /// Порядковый номер.
        /// </summary>
        public abstract int Order { get; set; }

        /// <summary>
        /// Заголовок.
        /// </summary>
        public abstract string Caption { get; set; }

        /// <summary>
        /// Основной цвет.
        /// </summary>
        [MemberMapper ( typeof ( ColorMapper ) )]
        public abstract Color Color1 { get; set; }

        /// <summary>
        /// Дополнительный цвет.
        /// </summary>
        [MemberMapper ( typeof ( ColorMapper ) )]
        public abstract Color Color2 { get; set; }

        /// <summary>
        /// Режим "закраски" фона.
        /// </summary>
        public abstract LinearGradientMode Gradient { get; set; }

        /// <summary>
        /// Прочие данные, связанные с кнопкой.
        /// </summary>
        [MemberMapper ( typeof ( SerializationMapper ) )]
        public abstract HotKeyExtendedData HotKeyExtendedData { get; set; }

		/// <summary>
		/// Описание стока
		/// </summary>
		[MapIgnore]
		[NoInstance]
		public virtual string Description
		{
			get
			{
				// Falls back to the NoName resource both when no stock is attached and when the
				// stock has no Name through INamedEntity.
				if ( Stock == null )
					return Properties.Resources.NoName;
				else if ( Stock is INamedEntity ne )
					return ne.Name;
				else
					return Properties.Resources.NoName;
			}
		}

        /// <summary>
        /// Проверяет корректность привязки Shortcut к Stock
        /// </summary>
        public bool IsValid ( Stock stock )
        {
            if ( stock == null )
                return false;
            // A stock type with no entry in the mapping dictionary yields StockName.Empty and can
            // never match, so it is rejected before the comparison.
            var stockName = MapDataDictionary.GetStockName ( stock.GetType ( ) );
            if ( stockName == StockName.Empty )
                return false;
            // Both the id and the stock type must match, so a stock of another type that happens
            // to share the Id is not a valid binding.
            return stock.Id == StockId && stockName == StockTypeId;
        }

        /// <summary>
        /// Строкове имя для шортката
        /// </summary>
        [MapIgnore]
        [NoInstance]
        public string DisplayShortcut
        {
            get
            {
                // Zero means no shortcut was assigned and is shown with the "no" resource text.
                if ( Shortcut == 0 )
                    return Properties.Resources.no;
                // When the Control bit is set, XOR clears it and only the rest is named, so
                // Keys.Control | Keys.F1 displays as F1 without the modifier.
                if ( ( Shortcut & ( int ) Keys.Control ) == ( int ) Keys.Control )
                    return ( ( Keys ) ( ( int ) Keys.Control ^ Shortcut ) ).ToString ( );
                return ( ( Keys ) Shortcut ).ToString ( );
            }
        }

        #region Сторинг для HotKeyExtendedData

        /// <summary>
        /// Изображение кнопки.
        /// </summary>
        [MapIgnore]
        public Bitmap Image
        {
            get { return HotKeyExtendedData.Image; }
            set
            {
                // Images are shrunk so that neither side exceeds 60 pixels, keeping the aspect
                // ratio. For example, 120x90 gives r = max(2, 1.5) = 2 and a 60x45 copy. Null and
                // images already within 60x60 are stored unchanged.
                if ( value != null)
                {
                    Bitmap bmp = value;
                    double rY = ( double ) bmp.Width / 60;
                    double rX = ( double ) bmp.Height / 60;
                    double r = Math.Max ( rX, rY );
                    if ( r > 1 )
                        HotKeyExtendedData.Image = new Bitmap ( bmp, ( int ) Math.Round ( bmp.Width / r ), ( int ) Math.Round ( bmp.Height / r ) );
                    else
                        HotKeyExtendedData.Image = value;
                }
                else
                    HotKeyExtendedData.Image = value;
            }
        }

        [MapIgnore]
        public ImageLocation ImageLocation
        {
            get
            {
                return HotKeyExtendedData.ImageLocation;
            }
            set
            {
                HotKeyExtendedData.ImageLocation = value;
            }
        }

        [MapIgnore]
        public HorzAlignment HAlignment
        {
            get
            {
                return HotKeyExtendedData.HAlignment;
            }
            set
            {
                HotKeyExtendedData.HAlignment = value;
            }
        }

        [MapIgnore]
        public VertAlignment VAlignment
        {
            get
            {
                return HotKeyExtendedData.VAlignment;
            }
            set
            {
                HotKeyExtendedData.VAlignment = value;
            }
        }

        [MapIgnore]
        public bool ShowHotKeyImage
        {
            get
            {
                return HotKeyExtendedData.ShowHotKeyImage;
            }
            set
            {
                HotKeyExtendedData.ShowHotKeyImage = value;
            }
        }

        [MapIgnore]
        public Bitmap BackgroundImage
        {
            get { return HotKeyExtendedData.BackgroundImage; }
            set
            {
                // Same scaling as Image but with a 256-pixel limit: a 512x128 picture gives r = 2
                // and is stored as 256x64.
                if ( value != null )
                {
                    Bitmap bmp = value;
                    double rY = ( double ) bmp.Width / 256;
                    double rX = ( double ) bmp.Height / 256;
                    double r = Math.Max ( rX, rY );
                    if ( r > 1 )
                        HotKeyExtendedData.BackgroundImage = new Bitmap ( bmp, ( int ) Math.Round ( bmp.Width / r ), ( int ) Math.Round ( bmp.Height / r ) );
                    else
                        HotKeyExtendedData.BackgroundImage = value;
                }
                else
                    HotKeyExtendedData.BackgroundImage = value;
            }
        }

        [MapIgnore]
        public Color ForeColor
        {
            get { return HotKeyExtendedData.ForeColor; }
            set { HotKeyExtendedData.ForeColor = value; }
        }
        
        [MapIgnore]
        public LocaleTextList Formats
        {
            get { return HotKeyExtendedData.Formats; }
            set { HotKeyExtendedData.Formats = value; }
        }

        #endregion
        /// <summary>
        /// Exposes HotKeyId as the Id of ISetId, so code that assigns ids through that interface
        /// writes the primary key.
        /// </summary>
        [MapIgnore]
        int ISetId.Id
        {
            get { return HotKeyId; }
            set { HotKeyId = value; }
        }
    }
}
