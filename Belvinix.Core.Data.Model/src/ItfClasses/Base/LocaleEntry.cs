/*
 * Stores one localized text with its culture name and builds a CultureInfo from that name. The
 * CultureInfo is created on first read and kept until LocaleName changes.
 */
using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using System.Globalization;

namespace Belvinix.Core.Data.Model.ItfClasses.Base
{
    /// <summary> Локализованное сообщение </summary>
    [XmlType(AnonymousType = true)]
    public abstract class LocaleEntry : EditableObject<LocaleEntry>
    {
        private CultureInfo _culture = null;

        /// <summary> Наименование культуры </summary>
        public abstract string LocaleName { get; set; }
        /// <summary> Текст сообщения </summary>
        public abstract string Text { get; set; }

        /// <summary> Культура для текста </summary>
        [XmlIgnore]
        public CultureInfo Culture
        {
            get
            {
                // Built lazily from LocaleName; for example, "ru-RU" produces the matching
                // CultureInfo.
                if (_culture == null)
                    _culture = new CultureInfo(LocaleName);
                return _culture;
            }
            set
            {
                // The culture is stored first, then its Name is written to LocaleName so
                // serialization keeps only the name.
                _culture = value;
                LocaleName = _culture.Name;
            }
        }

       
        protected override void OnPropertyChanged(string propertyName)
        {
            // Drops the cached culture so the next Culture read rebuilds it from the new name.
            if (propertyName == "LocaleName")
                _culture = null;
            base.OnPropertyChanged(propertyName);
        }
    }
}
