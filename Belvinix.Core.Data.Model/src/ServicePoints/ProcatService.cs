/*
 * Service point of the ProcatService kind, kept in the ServicePoint table and told apart by
 * SpType. It adds an abstract Code property, implemented in the subclass that TypeAccessor
 * generates in CreateInstance.
 */
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Model.ServicePoints
{
    [TableName(@"ServicePoint")]
    public abstract class ProcatService : ServicePoint
    {

        public override ServicePointType SpType
        {
            get { return ServicePointType.ProcatService; }
        }

        public static ProcatService CreateInstance()
        {
            return TypeAccessor.CreateInstance<ProcatService>();
        }

        public abstract string Code { get; set; }
    }
}
