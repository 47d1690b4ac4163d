namespace Belvinix.Core.Data.Model.Agreements
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Xml.Serialization;
    using Belvinix.Common.Misc.DataAccess;
    using Belvinix.Common.Misc.DataAccess.Base;
    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.DataAccess;
    using BLToolkit.TypeBuilder;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Interfaces;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Data.Model.Properties;

    /// <summary>
    /// Документ, устанавливающий права на доступ к Клубной карте.
    /// </summary>
    [MapField("AgreementId", "Id")]
    [MapField("AgreementTypeId", "Type.Id")]
    [Identity(FieldName = "Id")]
    public abstract class Agreement : Stock, INamedEntity, ITag
    {
        /// <summary>
        /// Тип.
        /// </summary>
        [Relation]
        public abstract AgreementType Type { get; set; }

        /// <summary>
        /// Дата, с которой действует соглашение.
        /// В случае отсутствия прокат будет невозможен
        /// </summary>
        public abstract DateTime? From { get; set; }

        /// <summary>
        /// Дата окончания действия.
        /// В случае отсутствия прокат будет невозможен
        /// </summary>
        public abstract DateTime? To { get; set; }

        /// <summary>
        /// Идентификатор субъекта, принимающего Соглашение.
        /// </summary>
        public abstract int? UserId { get; set; }

        /// <summary> Идентификатор аккаунта, для которого действует данное соглашение </summary>
        [NonUpdatable(OnInsert = false)]
        public abstract int SuperAccountId { get; set; }

        /// <summary>
        /// Причина, параметры.
        /// </summary>
        public abstract string Comment { get; set; }

        /// <summary>
        /// Действует ли указанное Соглашение в день <c>now</c>.
        /// </summary>
        [Parameter(true)]
        public abstract bool IsActive { get; set; }

        /// <summary>Получить имя данной сущности для аудита</summary>
        /// <returns>Имя сущности для аудита</returns>
        public override string GetAuditEntityName()
        {
            return Resources.Agreement_GetAuditEntityName;
        }

        /// <summary>
        /// Возвращает наименование типа документа
        /// </summary>
        [MapIgnore]
        public string Name
        {
            get
            { 
                return this.Type.Name;
            }

            // The name comes from Type and cannot be set; assignments are ignored.
            set
            {
            }
        }

        /// <summary>
        /// Возвращает тэг с весом на указанное время
        /// </summary>
        /// <returns>Тэг с весом 1, если Соглашение действует в указанное время, иначе с весом 0</returns>
        public IAccountTag GetTag(DateTime now)
        {
            // The weight is 1 inside the validity period and 0 outside it; IsActive is not
            // checked.
            decimal weight = IsValidForTime(now) ? decimal.One : decimal.Zero;

            // The tag comes from the agreement type, so Type must be loaded.
            return new AccountTagDataObject(((ITag)this).Tag, weight);
        }

        /// <summary>
        /// Was agreement active at specified time
        /// </summary>
        /// <param name="now">specified time for check at</param>
        /// <returns>true or false</returns>
        public bool IsValidForTime(DateTime now)
        {
            // A missing bound falls back to now itself and passes, so a null From or To leaves
            // that side open. Both ends are inclusive.
            return now >= this.From.GetValueOrDefault(now) && now <= this.To.GetValueOrDefault(now);
        }

        /// <summary>
        /// Преобразует документ в строку
        /// </summary>
        /// <returns>Вывести представление объекта</returns>
        public override string ToString()
        {
            return this.ToString(false);
        }

        /// <summary>
        /// Преобразует документ в строку
        /// </summary>
        /// <param name="boldName">Наименование типа документа выводить жирным</param>
        /// <returns>Вывести представление объекта</returns>
        public string ToString(bool boldName)
        {
            var sb = new StringBuilder();
            if (boldName)
            {
                sb.Append("<b>");
            }

            sb.Append(this.Type.Name);

            if (boldName)
            {
                sb.Append("</b>");
            }

            if (this.From.HasValue)
            {
                sb.AppendFormat(" с {0:d}", this.From);
            }

            if (this.To.HasValue)
            {
                sb.AppendFormat(" по {0:d}", this.To);
            }

            return sb.ToString();
        }

        Tag ITag.Tag
        {
            get
            {
                // Agreements of the same type share one tag, and assignments to it are ignored.
                return this.Type.Tag;
            }

            set
            {
            }
        }
    }
}
