namespace Belvinix.Core.Transaction
{
    /// <summary>
    /// Values are implicit with DoubleSided as 0. Returning a deposit as cash records OneSided.
    /// Reordering shifts every later value.
    /// </summary>
    public enum TransactionType
    {
        /// <summary>
        /// Двусторонняя.
        /// </summary>
        DoubleSided,

        /// <summary>
        /// Односторонняя.
        /// </summary>
        OneSided,

        /// <summary>
        /// Связка.
        /// </summary>
        Linked,

        /// <summary>
        /// Добавляем запись об операции или обновляем, если операция с таким уникальным ключем уже была.
        /// </summary>
        InsertOrUpdate,

        /// <summary>
        /// Просто обновляем запись.
        /// </summary>
        TransactionUpdate,

        /// <summary>
        /// Для каждой мастер-транзакции, которая добавляется в стек, будет запущена отдельная бизнес-транзакция.
        /// </summary>
        OpenMasterTransaction
    }
}
