/*
 * Maps to the SostKassa table with identity Id and holds cash register figures: shift, check
 * number, and cash and non-cash amounts in and out, with name and computer name.
 */
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Misc
{
    [TableName("SostKassa")]
    [Identity(FieldName="Id")]
    public abstract class PosBase : Stock
    {
        public abstract int Smena { get; set; }

        public abstract int Ncheck { get; set; }

        /// <summary>
        /// A plain auto-property, unlike the abstract members around it.
        /// </summary>
        public  decimal Vines { get; set; }

        public abstract decimal Vnes { get; set; }

        public abstract decimal NalIn { get; set; }

        public abstract decimal BeznalIn { get; set; }

        public abstract decimal NalOut { get; set; }

        public abstract decimal BeznalOut { get; set; }

        public abstract string Name { get; set; }

        public abstract string ComputerName { get; set; }
    }
}
