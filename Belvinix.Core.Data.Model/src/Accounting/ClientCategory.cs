/*
 * Declares the client category stock, which has a name, an administrative flag, a string external
 * id and an indicator. CreateInstance builds it through the generic Stock factory, and the audit
 * entity name is read from the resources.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.Mapping;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Model.Accounting
{
    [MapField("ClientCategoryId", "Id")]
    public abstract class ClientCategory : Stock, INamedEntity, IIndicate
    {
        public abstract string Name { get; set; }
        public abstract bool IsAdministrative { get; set; }
        public abstract string ExternalId { get; set; }

        /// <summary>
        /// The AccessCode column is converted to and from Indicate by Indicate.Mapper.
        /// </summary>
        [MapField("AccessCode"), MemberMapper(typeof(Indicate.Mapper))]
        public abstract Indicate Indicator { get; set; }

        /// <summary>
        /// Создание экземпляра класса с заполнением полей по умалчианию
        /// </summary>
        /// <returns></returns>
        public static ClientCategory CreateInstance()
        {
            return CreateInstance<ClientCategory>();
        }
        
        /// <inheritdoc />
        public override string GetAuditEntityName()
        {
            return Properties.Resources.ClientCategory_GetAuditEntityName;
        }
    }
}
