namespace Belvinix.Core.Data.Model
{
    /// <summary>
    /// Товар (то, что продаётся и проверяется правилами); реализуется стоками
    /// </summary>
    public interface IProduct
    {
    }
}
