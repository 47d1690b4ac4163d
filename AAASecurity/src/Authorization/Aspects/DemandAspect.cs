/*
 * Before each intercepted call, asks the authorization manager to demand the security object built
 * from the called method. Root users skip the check entirely.
 */
using BLToolkit.Aspects;
using BLToolkit.Reflection;
using BLToolkit.Mapping;

namespace AAASecurity.Authorization.Aspects
{
    public class DemandAspect : Interceptor
    {
        public DemandAspect()
        {
        }
        protected override void BeforeCall(InterceptCallInfo info)
        {
            if (!AuthorizationManager.IsRoot)
                AuthorizationManager.Instance.Demand(
                    SecurityObject.GetInstance(info.CallMethodInfo.MethodInfo)
                    );
        }
    }
}
