namespace ALVITIA.License.Core
{
    /// <summary>
    /// Состояние пакета лицензии
    /// </summary>
    public enum PacketState
    {
        /// <summary>
        /// Пакет можно использовать
        /// </summary>
        Usable,
        /// <summary>
        /// Пакет близок к исчерпанию
        /// </summary>
        Attention,
        /// <summary>
        /// Пакет исчерпан
        /// </summary>
        Unusable,
        /// <summary>
        /// Пакет недействителен
        /// </summary>
        Invalid,
        None = Usable
    }
}
