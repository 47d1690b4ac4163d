using Belvinix.Core.Data.Model.Base;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.DetailedStocks
{
    /// <summary>
    /// Интерфейс склада с детализацией
    /// </summary>
    /// <typeparam name="TOwnerType">Тип хранилища</typeparam>
    /// <typeparam name="TDetailsType">Тип элемента детализации</typeparam>
    public interface IHasDetails<TOwnerType, TDetailsType>
        where TOwnerType : Stock, IHasDetails<TOwnerType, TDetailsType>
        where TDetailsType : DetailStock<TOwnerType, TDetailsType>
    {
        /// <summary>
        /// Элементы детализации
        /// </summary>
        DetailsCollection<TOwnerType, TDetailsType> Details { get; }
    }
}
