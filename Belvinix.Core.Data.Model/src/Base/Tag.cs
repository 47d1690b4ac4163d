namespace Belvinix.Core.Data.Model.Base
{
    using System.Xml.Serialization;
    using BLToolkit.Mapping;
    using BLToolkit.DataAccess;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Тэг.
    /// </summary>
    [MapField("TagId", "Id")]
    [Identity(FieldName = "Id")]
    [XmlType("abstract:Tag", AnonymousType = true)]
    public abstract class Tag : Stock, INamedEntity
    {
        /// <summary>
        /// Получить Наименование объекта
        /// </summary>
        /// <returns>Значение, соответствующее наименованию объекта</returns>
        public abstract string Name { get; set; }

        /// <summary>Получить имя данной сущности для аудита</summary>
        /// <returns>Имя сущности для аудита</returns>
        public override string GetAuditEntityName()
        {
            // The audit name comes from localised resources.
            return Resources.Tag_GetAuditEntityName;
        }
    }
}
