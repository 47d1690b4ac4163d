/*
 * Generic base for views that bind a LookupInterface entry and expose its Stock typed as T.
 * Subclasses add display properties computed from InnerObject.
 */
using System;
using BLToolkit.ComponentModel;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{

    /// <summary>
    /// Обертка над LookupInterface.
    /// </summary>
    public class LookupInterfaceView<T> : IObjectView where T : Stock
    {
        protected LookupInterface _lookupInterface;

        public object Object
        {
            get { return _lookupInterface;}
            set { _lookupInterface = (LookupInterface)value; }
        }
        
        public T InnerObject
        {
            // Null for folders and for stocks that are not T, so derived getters check InnerObject
            // before using it.
            get { return !_lookupInterface.IsFolder && _lookupInterface.Stock is T ? (T)_lookupInterface.Stock : null; }
            set
            {
                // Replacement requires the entry to already hold a T; otherwise
                // InvalidOperationException is thrown.
                if (!_lookupInterface.IsFolder && _lookupInterface.Stock is T)
                {
                    _lookupInterface.Stock = value;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        public int ImageIndex
        {
            // Delegates to the static LookupInterface.GetImageIndex with the wrapped entry.
            get { return LookupInterface.GetImageIndex(_lookupInterface); }
        }
    }
}
