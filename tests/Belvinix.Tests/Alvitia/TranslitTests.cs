/*
 * Checks Cyrillic to Latin transliteration: letters such as щ and ю become letter pairs, the hard
 * sign becomes two apostrophes, Latin text and digits pass through, and null gives an empty
 * string.
 */
using ALVITIA.Common;
using Xunit;

namespace Belvinix.Tests.Alvitia
{
    public class TranslitTests
    {
        [Theory]
        [InlineData("Щука Юля", "Shhuka Yulya")]
        [InlineData("съезд", "s''ezd")]
        [InlineData("Ski-2", "Ski-2")]
        [InlineData(null, "")]
        public void Transliterates(string text, string expected)
        {
            Assert.Equal(expected, TranslitHelper.ConvertToTranslit(text));
        }
    }
}
