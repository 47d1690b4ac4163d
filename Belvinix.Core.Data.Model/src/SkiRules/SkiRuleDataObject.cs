/*
 * Database-mapped stock row that stores a rule tree as XML text in the RuleRaw column and exposes
 * it as a parsed RuleBase.
 */
using System.IO;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.SkiRules
{
    [TableName("Rule")]
    [MapField("RuleId", "Id")]
    [Identity(FieldName = "Id")]
    public abstract class SkiRuleDataObject : Stock, INamedEntity
    {
        /// <summary>
        /// Имя скидки
        /// </summary>
        public abstract string Name { get; set; }

        /// <summary>
        /// Сериализованное правило
        /// </summary>
        [MapField("RuleRaw")]
        public abstract string SerializedRule { get; set; }

        /// <summary>
        /// Проинтерпретированное <see cref="SerializedRule"/> правило
        /// </summary>
        [MapIgnore]
        public RuleBase Rule
        {
            // Parses anew on every read, so each get returns a separate tree, and edits to it are
            // not stored unless the tree is assigned back through the setter.
            get { return string.IsNullOrEmpty(SerializedRule) ? null : RuleBase.DeserializeXml(new StringReader(SerializedRule)); }
            // Null clears the stored text.
            set { SerializedRule = value == null ? null : value.Serialize(); }
        }

        public override string GetAuditEntityName()
        {
            return Properties.Resources.SkiRuleDataObject_GetAuditEntityName;
        }
    }
}
