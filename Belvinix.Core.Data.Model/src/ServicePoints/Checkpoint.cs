/*
 * Checkpoint service point stored in the ServicePoint table and told apart by SpType. Instances
 * come from TypeAccessor because the class is abstract.
 */
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Model.ServicePoints
{
    [TableName(@"ServicePoint")]
    public abstract class Checkpoint : ServicePoint
    {
        public override ServicePointType SpType
        {
            get
            {
                return ServicePointType.Checkpoint;
            }
        }

        public static Checkpoint CreateInstance()
        {
            return TypeAccessor.CreateInstance<Checkpoint>();
        }
    }
}
