/*
 * Binds the insurance category contained in a LookupInterface entry. A folder or a different stock
 * yields null, and assigning a category requires the entry to already hold one.
 */
using System;
using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Insurance;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Представление для типа страховки
    /// </summary>
    public class InsuranceCategoryTypeView : IObjectView
    {
        private LookupInterface _lookupInterface;

        /// <summary>
        /// The explicit cast rejects anything other than a LookupInterface with
        /// InvalidCastException.
        /// </summary>
        public object Object { get { return _lookupInterface; } set { _lookupInterface = (LookupInterface)value; } }

        public InsuranceCategory InsuranceCategory
        {
            // Both conditions must hold: a non-folder entry and a Stock of type InsuranceCategory.
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is InsuranceCategory ? (InsuranceCategory)_lookupInterface.Stock : null; }
            set
            {
                // Any other entry, including a folder, raises InvalidOperationException instead of
                // being overwritten.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is InsuranceCategory)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }
    }
}
