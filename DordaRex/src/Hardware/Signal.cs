using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Код какой сигнал проигрывать.
    /// 247 из 256 значений не используются, если менять - внести изменения в индикацию.
    /// ВНИМАНИЕ не менять нумерацию, чтобы значения в БД были актуальны.
    /// </summary>
    public enum Signal
    {
        /// <summary>
        /// Off must stay 0; ToString skips a zero horn.
        /// </summary>
        [CaptionAttribute("Выключен")]
	Off = 0,			// 0
        /// <summary>
        /// Horn takes the low 7 bits of the mask, so values must stay below 128.
        /// </summary>
        [CaptionAttribute("Действительный билет")]
	Valid,				// 1
        [CaptionAttribute("Недействительный билет")]
	NotValid,			// 2
        [CaptionAttribute("Ошибка")]
	Error,				// 3
        [CaptionAttribute("Тревога тампера")]
	TamperAlarm,			// 4
        [CaptionAttribute("Внимание")]
	Attention,			// 5
	[CaptionAttribute("Пульс")]
	Impulse,			// 6
	[CaptionAttribute("Короткий импульс")]
	ShortImpulse,			// 7
	[CaptionAttribute("Подавление")]
	SoundSupressor,			// 8
        [CaptionAttribute("Внешний сигнал")]
	ExternalHorn,			// 9
	/// <summary>
	/// MoveBack is the highest value, 10.
	/// </summary>
	[CaptionAttribute("Отойдите")]
	MoveBack,			// 10
    }
}
