/*
 * Contract for a float TimeDelay; AbonementType stores it and Abonement forwards it.
 */
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.Data.Model.Base
{
    public interface ITimeDelay
    {
        float TimeDelay { get; set; }
    }
}
