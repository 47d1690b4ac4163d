/*
 * Tests two pieces of the pass controller model: when a UnifiedPass counts as completed, and how
 * IndicateStuff packs lamp and horn settings into an integer mask and reads them back. Lamps is a
 * bare IIndicateBlLib implementation that only holds values for Mask to read and Parse to fill.
 */
using System;
using DordaRex;
using DordaRex.Hardware;
using Xunit;

namespace Belvinix.Tests.DordaRex
{
    public class PassTests
    {
        private class Lamps : IIndicateBlLib
        {
            public bool IsIndicate { get; set; }
            public Light Red { get; set; }
            public Light Green { get; set; }
            public Light Yellow { get; set; }
            public Signal Horn { get; set; }
        }

        // действия прохода так, как их складывает контроллер проходов
        [Theory]
        [InlineData(UPassAction.Begin, UPassResult.NonResult, false)]
        [InlineData(UPassAction.Begin | UPassAction.SuccessBegin, UPassResult.NoAccess, true)]
        [InlineData(UPassAction.Begin | UPassAction.SuccessBegin, UPassResult.NonResult, false)]
        [InlineData(UPassAction.Begin | UPassAction.SuccessBegin | UPassAction.End, UPassResult.NonResult, false)]
        [InlineData(UPassAction.Begin | UPassAction.SuccessBegin | UPassAction.End | UPassAction.SuccessEnd, UPassResult.NonResult, true)]
        public void PassIsCompletedAfterBothStagesOrRefusal(UPassAction action, UPassResult result, bool completed)
        {
            // A pass is completed after a refusal that follows a successful begin, or once all
            // four stage flags are set; a begin alone, or begin and end without SuccessEnd, is not
            // completed.
            var pass = new UnifiedPass(null, "0A0B", DateTime.Now) { CurrAction = action, Result = result };
            Assert.Equal(completed, pass.IsCompleted());
            Assert.Equal("UnifiedPass", pass.GetLogName());
        }

        [Fact]
        public void IndicationMaskRoundTripsAndReads()
        {
            var lamps = new Lamps { Red = Light.On, Yellow = Light.FastFirstOn, Horn = Signal.Valid };
            var mask = IndicateStuff.Mask(lamps);
            // The exact value pins the bit layout, and Parse below must read the same fields back
            // from it.
            Assert.Equal(0x01000201, mask);

            var parsed = (Lamps)IndicateStuff.Parse(mask, new Lamps());
            // IsIndicate was never set on the source lamps, but parsing a non-zero mask sets it; a
            // mask of 0 produces the no-indication text.
            Assert.True(parsed.IsIndicate);
            Assert.Equal(Light.On, parsed.Red);
            Assert.Equal(Light.Off, parsed.Green);
            Assert.Equal(Light.FastFirstOn, parsed.Yellow);
            Assert.Equal(Signal.Valid, parsed.Horn);
            Assert.StartsWith("Красный, Желтый ", IndicateStuff.ToString(parsed));
            Assert.Equal("Нет индикации", IndicateStuff.ToString(IndicateStuff.Parse(0, new Lamps())));
        }

        [Fact]
        public void ParseRefusesMissingTarget()
        {
            // A null target object is rejected with ArgumentException instead of being filled.
            Assert.Throws<ArgumentException>(() => IndicateStuff.Parse(1, null));
        }
    }
}
