/*
 * Locker category type. Its UseKeys flag is stored in the "OneTime" column and starts as false
 * through Parameter.
 */
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.TypeBuilder;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.Resources
{
    public abstract class LockerType: Resource, INamedEntity
    {
        [MapField("OneTime"), Parameter(false)]
        public abstract bool UseKeys { get; set; }
    }
}
