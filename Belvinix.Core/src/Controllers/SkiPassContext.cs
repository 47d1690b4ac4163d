using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Контекст для тарификации
    /// </summary>
    public class SkiPassContext
    {
        /// <summary>
        /// Точка обслуживания,  в которой провдится операция
        /// </summary>
        public ServicePoint ServicePoint { get; set; }
        /// <summary>
        /// Клиент для которого проводится операция
        /// </summary>
        public SuperAccount Client { get; set; }
        /// <summary>
        /// Тип услуги
        /// </summary>
        public AccountStock AccessType { get; set; }
        /// <summary>
        /// Список необходимых транзакций
        /// </summary>
        public TransactionStack Stack { get; internal set; }
    }
}
