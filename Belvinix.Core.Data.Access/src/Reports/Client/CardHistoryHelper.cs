/*
 * Abstract row shape that BLToolkit fills from GetCardGiveHistory, matching its properties to the
 * query's column aliases by name.
 */
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access.Reports.Client
{
    public abstract class CardHistoryHelper
    {
        public abstract int CardId { get; set; }
        public abstract string Code { get; set; }
        public abstract System.DateTime TransTime { get; set; }
        public abstract int SuperAccountIdTo { get; set; }
    }
}
