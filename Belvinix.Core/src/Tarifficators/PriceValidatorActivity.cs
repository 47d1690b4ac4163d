/*
 * Rejects negative prices with PriceValidationFailedException; zero and positive prices pass.
 */
using Belvinix.Common.Misc;

namespace Belvinix.Core.Tarifficators
{
    public class PriceValidatorActivity
    {
        public static void Validate(decimal price)
        {
            if (price < 0)
                throw new PriceValidationFailedException();
        }
    }
}
