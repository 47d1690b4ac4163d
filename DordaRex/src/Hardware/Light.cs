/*
 * Lamp behaviour codes, stored as numbers and packed by IndicateStuff into a 7-bit field, so any
 * value must stay within 0 to 127.
 */
using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Код как светиться лампа.
    /// 127 из 256 значений не используются, если менять - внести изменения в индикацию.
    /// ВНИМАНИЕ не менять нумерацию, чтобы значения в БД были актуальны.
    /// </summary>
    public enum Light
    {
        /// <summary>
        /// Off (0) is skipped by IndicateStuff.ToString, and On (1) is printed as the bare colour
        /// name; every other value gets its converter text.
        /// </summary>
        [CaptionAttribute("Выключен")]
	Off,				// 0
        [CaptionAttribute("Горит")]
	On,				// 1
	/// <summary>
	/// Values 2 to 5 are fast or slow switch-on and switch-off.
	/// </summary>
	[CaptionAttribute("Быстрое зажигание")]
	FastFirstOn,			// 2
        [CaptionAttribute("Медленное зажигание")]
	SlowFirstOn,			// 3
        [CaptionAttribute("Медленное гашение")]
	SlowFirstOff,			// 4
        [CaptionAttribute("Быстрое гашение")]
	FastFirstOff,			// 5
        /// <summary>
        /// Values 6 to 9 select a row, 10 to 13 a count of blinks, and 14 to 16 a lamp in one of
        /// three rows.
        /// </summary>
        [CaptionAttribute("Первый ряд")]
	FirstRow,			// 6
        [CaptionAttribute("Второй ряд")]
	SecondRow,			// 7
        [CaptionAttribute("Третий ряд")]
	ThirdRow,			// 8
        [CaptionAttribute("Четвертый ряд")]
	FouthRow,			// 9
        [CaptionAttribute("Одно мигание")]
	OnePulse,			// 10
        [CaptionAttribute("Два мигания")]
	TwoPulses,			// 11
	[CaptionAttribute("Три мигания")]
	ThreePusles,			// 12
	[CaptionAttribute("Четыре мигания")]
	FrourPulses,			// 13
        [CaptionAttribute("Лампа в первом из 3 рядов")]
	LampInFirstOfThreeRows,		// 14
        [CaptionAttribute("Лампа во втором из 3 рядов")]
	LampInSecondOfThreeRows,	// 15
        [CaptionAttribute("Лампа в третьем из 3 рядов")]
	LampInThirdOfThreeRows,		// 16
    }
}
