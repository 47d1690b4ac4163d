/*
 * Carries a hot key's extra appearance data in a form XmlSerializer can write. The bitmaps and the
 * text colour are kept out of the XML themselves and travel through substitute properties instead:
 * each image as PNG bytes and the colour as an ARGB integer, converted on every get and set.
 * Formats is abstract, so instances come from BLToolkit's type builder rather than from the
 * constructor here.
 */
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.ItfClasses.Base;

using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;


namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// Дополнительные данные горячей кнопки.
    /// </summary>
    [XmlType ( AnonymousType = true )]
    [XmlIncludeAbstract ( typeof ( LocaleEntry ) )]
    public abstract class HotKeyExtendedData : EditableObject<HotKeyExtendedData>
    {
        protected HotKeyExtendedData ( )
        {
            // ShowHotKeyImage starts true; XML deserialization sets properties after the
            // constructor, so a stored value overrides this default.
            ShowHotKeyImage = true;
        }

        #region Стартовые дизайнерские кнопки
        [XmlIgnore]
        public Bitmap Image
        {
            get;
            set;
        }

        [XmlIgnore]
        public Bitmap BackgroundImage
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Изображение для кнопки.
        /// </summary>
        [Browsable ( false )]
        [EditorBrowsable ( EditorBrowsableState.Never )]
        [XmlElement ( "Image" )]
        public byte[] LargeImageSerialized
        {
            // Each read re-encodes the image as PNG, so every serialization pays for a full
            // encode; a null image gives null bytes.
            get { return GetBytes ( Image ); }
            set { Image = SetBytes ( value ); }
        }

        /// <summary>
        /// Картинка на заднем фоне.
        /// </summary>
        [Browsable ( false )]
        [EditorBrowsable ( EditorBrowsableState.Never )]
        [XmlElement ( "BackgroundImage" )]
        public byte[] LargeBackImageSerialized
        {
            get { return GetBytes ( BackgroundImage ); }
            set { BackgroundImage = SetBytes ( value ); }
        }

        public ImageLocation ImageLocation
        {
            get;
            set;
        }

        public HorzAlignment HAlignment
        {
            get;
            set;
        }

        public VertAlignment VAlignment
        {
            get;
            set;
        }

        public bool ShowHotKeyImage
        {
            get;
            set;
        }
        
        [XmlIgnore]
        public Color ForeColor
        {
            get;
            set;
        }

        /// <summary>
        /// ToArgb packs alpha, red, green and blue into one int, and FromArgb restores the same
        /// components, so the colour survives the XML round trip as a number.
        /// </summary>
        [XmlElement("ForeColor")]
        public int ForeColorStore
        {
            get { return ForeColor.ToArgb ( ); }
            set { ForeColor = Color.FromArgb ( value ); }
        }

        public abstract LocaleTextList Formats { get; set; }

        /// <summary>
        /// Decodes the bytes and draws the result onto a fresh 32-bit ARGB bitmap. The copy no
        /// longer depends on the memory stream, which is disposed when the using block ends; null
        /// input yields null.
        /// </summary>
        private Bitmap SetBytes ( byte[] value )
        {
            if ( value == null )
                return null;

            using ( var ms = new MemoryStream ( value ) )
            {
                using ( var localBmp = new Bitmap ( ms ) )
                {
                    var newBmp = new Bitmap ( localBmp.Width, localBmp.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
                    using ( var g = Graphics.FromImage ( newBmp ) )
                    {
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.DrawImage ( localBmp, 0, 0, newBmp.Width, newBmp.Height );
                    }

                    return newBmp;
                }
            }
        }

        private byte[] GetBytes ( Bitmap img )
        {
            if ( img == null )
                return null;

            // Copying first means the caller's bitmap is only read, and saving the copy as PNG
            // gives the same format whatever the source image was.
            using ( var localBmp = new Bitmap ( img ) )
            {
                using ( var ms = new MemoryStream ( ) )
                {
                    localBmp.Save ( ms, System.Drawing.Imaging.ImageFormat.Png );
                    return ms.ToArray ( );
                }
            }
        }
    }
}
