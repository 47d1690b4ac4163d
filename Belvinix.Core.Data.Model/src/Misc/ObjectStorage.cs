/*
 * Storage row whose value is an arbitrary object serialized by the base mapper.
 */
using System;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;
using BLToolkit.DataAccess;
namespace Belvinix.Core.Data.Model.Misc
{
    public abstract class ObjectStorage : StorageBase<Object>
    {
        protected ObjectStorage() { }
    }
}
