/*
 * Raises CodeInput, carrying ExternalStringEventArgs, when a code arrives.
 */
namespace Belvinix.Core.SkiLease
{
    using System;

    public interface IProcatMainLogicInput
    {
        /// <summary>
        /// Пришёл код.
        /// </summary>
        event EventHandler<ExternalStringEventArgs> CodeInput;
    }
}
