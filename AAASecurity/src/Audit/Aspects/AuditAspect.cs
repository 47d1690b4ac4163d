/*
 * Intercepts calls to members marked with the audit attribute and writes an audit record at each
 * interception point, building the record's text from the attribute's message and selected
 * argument values. Every BLToolkit hook funnels into the same writer. The writer reads the
 * attribute from the intercepted method, takes the user from the authorization manager and hands
 * the event to the static audit journal, where the type and importance filters decide whether it
 * is stored. Argument names in the attribute are resolved to positions in the method's parameter
 * list, and a dotted name is followed into the argument through its object mapper.
 */
using System;
using System.Reflection;

using BLToolkit.Aspects;
using BLToolkit.Mapping;

using AAASecurity.Authorization;

namespace AAASecurity.Audit.Aspects
{
    public class AuditAspect : Interceptor
    {
        protected virtual void WrireEvent(InterceptCallInfo info)
        {
            // The attribute is read again through reflection on every call, inherited ones
            // included, and only the first one found supplies type, importance and message.
            var attrs = (Attribute[]) info.CallMethodInfo.MethodInfo.
                                           GetCustomAttributes(typeof (AuditAttribute), true);
            var attr = attrs[0] as AuditAttribute;
            // Every hook uses the call's start time, so after-call and finally records carry the
            // same timestamp as a before-call record.
            Audit.AddEvent(new Audit.Event
                               {
                                   DateTime = info.BeginCallTime,
                                   EvtType = attr.EventType,
                                   ImportanceLevel = attr.EventImportance,
                                   User = AuthorizationManager.Instance.User,
                                   Info = GetMessage(info, attr)
                               });
        }

        /// <summary>
        /// Which of these hooks fire is set by the intercept type given to the attribute, and each
        /// hook that fires writes its own record.
        /// </summary>
        protected override void AfterCall(InterceptCallInfo info)
        {
            WrireEvent(info);
        }

        protected override void BeforeCall(InterceptCallInfo info)
        {
            WrireEvent(info);
        }

        protected override void OnCatch(InterceptCallInfo info)
        {
            WrireEvent(info);
        }

        protected override void OnFinally(InterceptCallInfo info)
        {
            WrireEvent(info);
        }

        private static string GetMessage(InterceptCallInfo info, AuditAttribute attr)
        {
            var paramsInfo = info.CallMethodInfo.MethodInfo.GetParameters();
            var message = attr.Message;
            // With no parameter names the message is returned unformatted, so braces in it are not
            // treated as placeholders.
            if (attr.Params.Length > 0)
            {
                var tmp = new object[attr.Params.Length];
                var j = -1;
                foreach (var param in attr.Params)
                {
                    j++;
                    //cut the fields through which the links were done
                    int index;
                    string syrParam;  //for example, "Contract.Category.Name" -> "Contract"
                    // Worked example: for "Contract.Category.Name" the dot is at index 8, so the
                    // argument named Contract is located and "Category.Name" is read from it
                    // through the mapper.
                    if ((index = param.IndexOf('.')) > 0)
                        syrParam = param.Substring(0, index);
                    else
                        syrParam = param;
                    //get the index
                    var order = GetParamOrder(syrParam, paramsInfo);
                    // IndexOf gives -1 when there is no dot. A leading dot gives 0, which also
                    // lands here, so the whole dotted name must match a parameter name or the
                    // lookup throws.
                    if (index <= 0) // no implicit links
                        tmp[j] = ((object[])info.ParameterValues)[order];
                    else
                    {
                        //receive the type of parameter by the index
                        var type = paramsInfo[order].ParameterType;
                        //for obtaining mapper in accordance with this type
                        var om = Map.GetObjectMapper(type);
                        //we delete the first component (for example, Contract.Category.Name -> Category.Name)
                        var str = param.Substring(index + 1);
                        //apply the receiving method
                        tmp[j] = om.GetValue(((object[])info.ParameterValues)[order], str);
                    }
                }
                // Values fill the placeholders {0}, {1} and so on in the order the names were
                // listed in the attribute.
                return String.Format(message, tmp);
            }
            return message;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. An unknown name throws the audit aspect
        /// exception out of the hook that is writing the event.
        /// </summary>
        private static int GetParamOrder(string parameterName, ParameterInfo[] paramsInfo)
        {
            for (var i = 0; i < paramsInfo.Length; i++)
                if (paramsInfo[i].Name == parameterName)
                {
                    return i;
                }
            throw new AuditAspectException(string.Format("Invalid parameter name: {0}", parameterName));
        }
    }
}
