/*
 * Maps a stored agreement type: its name and an optional tag read through the TagId column.
 * Agreement uses both through its Type property, for its own Name and for the tag it reports.
 */
namespace Belvinix.Core.Data.Model.Agreements
{
    using Belvinix.Core.Data.Model.Base;

    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.DataAccess;
    using BLToolkit.TypeBuilder;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// TagId fills the Id of the nested Tag, and CanBeNull on the association allows a type without
    /// a tag.
    /// </summary>
    [MapField("AgreementTypeId", "Id")]
    [MapField("TagId", "Tag.Id")]
    [Identity(FieldName = "Id")]
    public abstract class AgreementType : Stock, INamedEntity
    {
        /// <summary>
        /// Наименование соглашения.
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Ассоциированный тэг.
        /// </summary>
        [Association(ThisKey = "Tag.Id", OtherKey = "Id", CanBeNull = true)]
        public abstract Tag Tag { get; set; }

        /// <summary>Получить имя данной сущности для аудита</summary>
        /// <returns>Имя сущности для аудита</returns>
        public override string GetAuditEntityName()
        {
            return Resources.AgreementType_GetAuditEntityName;
        }
    }
}
