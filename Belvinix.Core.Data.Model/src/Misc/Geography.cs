/*
 * Geographic area stored as a Stock with a name. The GeographyId column maps onto the inherited
 * Id, which is redeclared as a non-updatable, nullable primary key. Name is limited to 100
 * characters and is trimmed and validated through BLToolkit attributes.
 */
using System.ComponentModel;

using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// Географический район выполнения заказа.
    /// </summary>
    [MapField ( "GeographyId", "Id" ) ]
    public abstract class Geography : Stock, INamedEntity
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        [PrimaryKey]
        [NonUpdatable]
        [Nullable]
        public abstract override int Id { get; set; }

        /// <summary>
        /// Имя.
        /// </summary>
        [DisplayName ( "Имя" )]
        [MaxLength ( 100 )]
        [MinValue ( 1 )]
        [Trimmable]
        public abstract string Name { get; set; }

        /// <summary>
        /// Audit records label this entity with a localized resource string.
        /// </summary>
        public override string GetAuditEntityName()
        {
            return Properties.Resources.Geography_GetAuditEntityName;
        }
    }
}
