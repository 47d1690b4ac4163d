/*
 * Base for serializable entities that carry a string Code besides the inherited Guid.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ALVITIA.License.Core
{
    [DataContract, Serializable]
    public abstract class CodedEntity : EntityBase
    {
        #region Properties
        [DataMember]
        [System.ComponentModel.Browsable(false)]
        public string Code { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Ordinal, case-insensitive match, so "ABC" equals "abc"; Code must be non-null.
        /// </summary>
        public bool CodeEquals(string code)
        {
            return Code.Equals(code, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
