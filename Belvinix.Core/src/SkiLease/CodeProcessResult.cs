using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Core.SkiLease
{
    [DataContract(Namespace = "http://vendor.example/ski2")]
    [Serializable]
    public class CodeProcessResult
    {
        // Команды, которые необходимо обработать в приложении, работающем с инфокартами
        [DataMember]
        public List<SkiLeaseCommand> Commands;
    }
}
