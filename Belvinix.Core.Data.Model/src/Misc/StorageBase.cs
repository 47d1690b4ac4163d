/*
 * Base for key-value rows in the Storage table, where a string Key finds one serialized value of
 * type T.
 */
using System;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common.Misc.DataAccess;
namespace Belvinix.Core.Data.Model.Misc
{
    [TableName("Storage")]
    public abstract class StorageBase<T> : EditableObject<StorageBase<T>>
    {
        protected StorageBase() { }
        /// <summary>
        /// Primary key, written on insert and left out of updates.
        /// </summary>
        [PrimaryKey]
        [NonUpdatable(OnInsert = false)]
        public abstract string Key { get; set; }
        /// <summary>
        /// Stored in serialized form by SerializationMapper instead of as plain columns.
        /// </summary>
        [MemberMapper(typeof(SerializationMapper))]
        public abstract T Object { get; set; }
    }
}
