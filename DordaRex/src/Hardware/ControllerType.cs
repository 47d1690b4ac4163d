using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Тип контроллера.
    /// Эти названия используются: 
    /// 	универсальным сервером для именования библиотек;
    ///	дочерними библиотеками для именователей Mcu
    /// ВНИМАНИЕ не менять нумерацию, чтобы значения в БД были актуальны
    /// </summary>
    public enum ControllerType
    {
        /// <summary>
        /// Captions give display names; values without one presumably show their identifier.
        /// </summary>
        [CaptionAttribute("ДК 210")]
	DK210,              // 0
	Axess,              // 1
        [CaptionAttribute("Лот")]
	Lot,                // 2
	SY400,              // 3
        [CaptionAttribute("Виртуальный")]
	Virtual,            // 4
	AxessHs,            // 5
	GatAccess,          // 6
	GatReturn,          // 7
        DKLx,               // 8
        DKPic,              // 9
        [CaptionAttribute("Стойка АСКТ")]
        Askt = 10,            //10
        Mid,                //11
        Bpql233,            //12
    }
}
