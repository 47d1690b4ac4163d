/*
 * Contract for exposing one Tag; Abonement answers with its type's Tag2.
 */
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.Data.Model.Base
{
    public interface ITag
    {
        Tag Tag { get; set; }
    }
}
