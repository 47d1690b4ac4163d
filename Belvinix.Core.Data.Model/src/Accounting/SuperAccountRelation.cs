namespace Belvinix.Core.Data.Model.Accounting
{
    using System;
    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using Belvinix.Common.Misc.DataAccess.Base;

    /// <summary>
    /// Шлюз между аккаунтами (описание связей между ними)
    /// </summary>
    [MapField("ParentSuperAccountId", "ParentSuperAccount.Id")]
    [MapField("SlaveSuperAccountId", "SlaveSuperAccount.Id")]
    [MapField("SuperAccountRelationTypeId", "SuperAccountRelationType.Id")]
    public abstract class SuperAccountRelation : EditableObject<SuperAccountRelation>
    {
        ///<summary>
        /// Тип зависимости
        ///</summary>
        [Relation]
        public abstract SuperAccountRelationType SuperAccountRelationType { get; set; }

        ///<summary>
        /// Кто создал?
        ///</summary>
        public abstract int UserId { get; set; }

        ///<summary>
        /// Когда создал?
        ///</summary>
        public abstract DateTime Date { get; set; }

        ///<summary>
        /// Комментарий
        ///</summary>
        public abstract string Comment { get; set; }

        ///<summary>
        /// Учетная запись "Родитель"
        ///</summary>
        [Relation("ParentSuperAccountId", "SuperAccountId")]
        [Association(ThisKey = "ParentSuperAccount.Id", OtherKey = "Id", CanBeNull = false)]
        public abstract SuperAccount ParentSuperAccount { get; set; }

        ///<summary>
        /// Учетная запись "Наслдедник"
        ///</summary>
        [Relation("SlaveSuperAccountId", "SuperAccountId")]
        [Association(ThisKey = "SlaveSuperAccount.Id", OtherKey = "Id", CanBeNull = false)]
        public abstract SuperAccount SlaveSuperAccount { get; set; }
    }
}
