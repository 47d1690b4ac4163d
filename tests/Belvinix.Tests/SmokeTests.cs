using Xunit;

namespace Belvinix.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.True(true); }
    }
}
