/*
 * WCF contract requiring a session. OpenSession is initiating and returns a session description
 * plus an out CodeProcessResult, CloseSession is terminating, and TransmitCode submits one code
 * string per call. OpenSession declares faults with string detail.
 */
namespace Belvinix.Core.SkiLease
{
    using Belvinix.Common.Misc;

    [System.ServiceModel.ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required,
        Namespace = "http://cytebex.ru/ski2")]
    public interface ISkiLeaseService
    {
        [System.ServiceModel.OperationContract(IsInitiating = true)]
        [System.ServiceModel.FaultContract(typeof(string))]
        SessionDesc OpenSession(int saId, string opCardCode, int geographyId, StoredPledgesWorkAccess pledgeAccess,
            bool isCashierWaitingAllowed, out CodeProcessResult result);

        [System.ServiceModel.OperationContract(IsTerminating = true)]
        void CloseSession();

        [System.ServiceModel.OperationContract]
        CodeProcessResult TransmitCode(string code);
    }
}
