namespace DordaRex.Hardware
{
    /// <summary>
    /// Признак входа или выхода по считывателю.
    /// </summary>
    public enum EntryType
    {
        /// <summary>
        /// Entrance is 0, so an unset reader counts as an entrance.
        /// </summary>
        [ALVITIA.Common.Caption.CaptionAttribute("Вход")]
	Entrance,   // 0
        [ALVITIA.Common.Caption.CaptionAttribute("Выход")]
	Exit,       // 1
        [ALVITIA.Common.Caption.CaptionAttribute("Вход")]
	Entry = Entrance,
    }
}
