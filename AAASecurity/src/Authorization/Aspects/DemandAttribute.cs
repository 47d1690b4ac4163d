/*
 * Marks a method or property so that the demand aspect runs its permission check before every
 * call.
 */
using System;

using BLToolkit.Aspects;

namespace AAASecurity.Authorization.Aspects
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class DemandAttribute : InterceptorAttribute
    {
        public DemandAttribute()
            : base(typeof(DemandAspect), InterceptType.BeforeCall)
        {
        }
    }
}
