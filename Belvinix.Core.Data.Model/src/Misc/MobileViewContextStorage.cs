/*
 * Keeps a list of MobileViewContext objects in a single storage row under a fixed key.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;
using BLToolkit.DataAccess;
using Belvinix.Common.Misc.DataAccess;
namespace Belvinix.Core.Data.Model.Misc
{
    public abstract class MobileViewContextStorage : StorageBase<List<MobileViewContext>>
    {
        public const string MobileViewContextKey = "MobileViewContext";

        protected MobileViewContextStorage()
        {
            // The constructor assigns the fixed key and then accepts changes, so a new instance
            // does not start out marked as edited.
            Key = MobileViewContextKey;
            AcceptChanges();
        }
        /// <summary>
        /// Alias for the inherited Object value.
        /// </summary>
        public List<MobileViewContext> MobileViewContext
        {
            get { return Object; }
            set { Object = value; }
        }

    }
}
