namespace DordaRex.Hardware
{
    /// <summary>
    /// Общий предок всех компьютерных объектов.
	/// Устанавливается при получении конфигурации из БД.
	///		Все индексы устанавливаются с 1. 0 это в БД отсутствие ссылки. 
    /// </summary>
    public interface ICommunicationBase
	{
		/// <summary>
		/// Id 0 means no reference in the database, so valid ids start at 1.
		/// </summary>
		int Id { get; set; }		// Id индекс в таблице
		int RootId { get; set; }	// Id Компьютера
		string Name	{ get; set; }	// Название
    }
}
