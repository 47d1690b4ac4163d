/*
 * Gives binding access to the facility type held in a LookupInterface entry. Folders and entries
 * holding other stocks read as null, and a new value is accepted only over an existing facility
 * type.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для вида атракциона
    /// </summary>
    public class FacilityTypeView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// Must be set to a LookupInterface before FacilityType is used, since both accessors
        /// dereference it.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public FacilityType FacilityType
        {
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is FacilityType ? (FacilityType)_lookupInterface.Stock : null; }
            set
            {
                // Writes only when the entry is a non-folder that already holds a FacilityType;
                // otherwise InvalidOperationException.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is FacilityType)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
