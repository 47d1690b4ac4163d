/*
 * EmptyConfig holds no settings of its own and serves as the second type argument behind
 * GlobalConfiguration.Global. InternalConfig is ConfigurationBase closed over it.
 */
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc
{
    public class EmptyConfig : ConfigurationInstance
    {
    }

    public class InternalConfig : ConfigurationBase<EmptyConfig>
    {
    }
}
