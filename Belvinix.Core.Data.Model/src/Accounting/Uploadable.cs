/*
 * Declares a marker attribute that can be applied once per class or interface and is inherited. It
 * also declares ICategory, an interface mapping the CategoryId column to the Id of its required,
 * associated StockCategory.
 */
using System;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Признак выгружаемого типа.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
    public sealed class UploadableAttribute : Attribute
    {
    }

    /// <summary>
    /// Object that references a stock category.
    /// </summary>
    [MapField("CategoryId", "StockCategory.Id")]
    [Uploadable]
    public interface ICategory
    {
        /// <summary>
        /// The association joins StockCategory.Id to the category's Id and does not allow null.
        /// </summary>
        [Relation, Association(OtherKey = "Id", ThisKey = "StockCategory.Id", CanBeNull = false)]
        Category StockCategory { get; set; }
    }
}
