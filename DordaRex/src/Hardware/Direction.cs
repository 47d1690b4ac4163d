/*
 * Direction codes for passing a reader; Unknown is not a separate code but the same value 0 as
 * Default, so the two cannot be told apart.
 */
namespace DordaRex.Hardware
{
    /// <summary>
    /// Код направления прохода через считыватель, ИБП
    /// </summary>
    public enum Direction
    {
        [ALVITIA.Common.Caption.CaptionAttribute("По умолчанию")]
	Default,            // 0
        [ALVITIA.Common.Caption.CaptionAttribute("На вход")]
	Entry,              // 1
        [ALVITIA.Common.Caption.CaptionAttribute("На выход")]
	Exit,               // 2
        [ALVITIA.Common.Caption.CaptionAttribute("По умолчанию")]
	Unknown = Default,
    }
}
