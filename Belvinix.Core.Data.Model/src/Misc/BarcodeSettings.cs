/*
 * Holds barcode and receipt printing settings as abstract editable properties, so BLToolkit's type
 * builder generates the concrete class. Each Parameter attribute supplies the value a generated
 * instance starts with: for example, 50 for BarCodeHeight, 5 for SpaceLines and nFeed, and 100 for
 * Scale. The class is marked as an anonymous XML type for XML serialization.
 */
using BLToolkit.EditableObjects;
using BLToolkit.TypeBuilder;

using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace Belvinix.Core.Data.Model.Misc
{
    [XmlType ( AnonymousType = true )]
    public abstract class BarcodeSettings : EditableObject<BarcodeSettings>
    {
        [Parameter ( ( int ) 2 )]
        public abstract int BarCodeType { get; set; }

        [Parameter ( ( int ) 3 )]
        public abstract int BarCodeWidth { get; set; }

        [Parameter ( ( int ) 50 )]
        public abstract int BarCodeHeight { get; set; }

        [Parameter ( ( int ) 0 )]
        public abstract int BarCodeFont { get; set; }

        [Parameter ( ( int ) 1 )]
        public abstract int Podpis { get; set; }

        [Parameter ( ( int ) 5 )]
        public abstract int SpaceLines { get; set; }

        [Parameter ( true )]
        public abstract bool CutStritch { get; set; }

        /// <summary>
        /// Количество строк, отступ после чека
        /// </summary>
        [Parameter(5)]
        public abstract int nFeed { get; set; }
        
        /// <summary>
        /// Масштаб QR-кода
        /// </summary>
        [Parameter(100)]
        public abstract int Scale { get; set; }

        /// <summary>
        /// Выравнивание qr-кода
        /// </summary>
        [Parameter(0)]
        public abstract int Alignment { get; set; }
                
        /// <summary>
        /// Отступ слева
        /// </summary>
        [Parameter ( ( int ) 0 )]
        public abstract int LeftMargin { get; set; }
    }

}
