/*
 * Wraps a LookupInterface entry so a binding layer can read and edit the abonement type it holds,
 * along with that type's default duration in minutes. Object must be assigned before any other
 * property is read.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для типа абонемента
    /// </summary>
    public class AbonementTypeView : IObjectView
    {
        private LookupInterface _lookupInterface;

        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public AbonementType AbonementType
        {
            // Yields null for a folder or for an entry whose Stock is some other type.
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is AbonementType ? (AbonementType)_lookupInterface.Stock : null; }
            set
            {
                // Replacement is allowed only when the entry already holds an abonement type.
                // Folders and other stocks raise InvalidOperationException.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is AbonementType)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public Int32 DefaultMinutes
        {
            // Goes through AbonementType, so it only works on entries that currently hold an
            // abonement type.
            get { return (int)AbonementType.DefaultAmountInMinutes; }
            set { AbonementType.DefaultAmountInMinutes = value; }
        }
    }
}
