/*
 * Enums for the annotation attributes; the two [Flags] enums combine bit values, with Default as a
 * preset.
 */
using System;

namespace Belvinix.Common.Misc.JetBrains.Annotations
{
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, all three bits (1 | 2 | 4).
        /// </summary>
        Default = Access | Assign | Instantiated,
        Access = 1,
        Assign = 2,
        Instantiated = 4
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
