namespace Belvinix.Core.Data.Model.Accounting
{   
    using BLToolkit.Mapping;
    using BLToolkit.DataAccess;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Описывает типы отношений - иерархии
    /// </summary>
    [MapField("SuperAccountRelationTypeId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class SuperAccountRelationType : Stock, INamedEntity
    {
        ///<summary>
        /// Имя родителя
        ///</summary>
        public abstract string ParentName { get; set; }

        ///<summary>
        /// Имя наслдедника
        ///</summary>
        public abstract string SlaveName { get; set; }

        ///<summary>
        /// Тэг для родителя
        ///</summary>
        public abstract int? ParentTagId { get; set; }

        ///<summary>
        /// Тэг для наследника
        ///</summary>
        public abstract int? SlaveTagId { get; set; }

        ///<summary>
        /// Наслдедовать ли тэг родителя
        ///</summary>
        public abstract int ParentTagInheritance { get; set; }

        ///<summary>
        /// Наименование типа
        ///</summary>
        [MapIgnore]
        public string Name
        {
            get
            {
                // The name is built as "Parent->Slave" from the two role names and cannot be set;
                // assignments are ignored.
                return string.Format("{0}->{1}", this.ParentName, this.SlaveName);
            }

            set
            { 
            }
        }

        /// <summary>Получить имя данной сущности для аудита</summary>
        /// <returns>Имя сущности для аудита</returns>
        public override string GetAuditEntityName()
        {
            return Resources.SuperAccountRelationType_GetAuditEntityName;
        }
    }
}
