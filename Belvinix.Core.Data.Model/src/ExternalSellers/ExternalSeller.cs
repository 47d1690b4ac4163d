using BLToolkit.Mapping;
using BLToolkit.DataAccess;

using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;

namespace Belvinix.Core.Data.Model.ExternalSellers
{
	// ReSharper disable once InconsistentNaming
	public class ExternalSeller : Base.ISetId
	{
		/// <summary>
		/// Maps to the ExternalSellerId column. As an identity, the value is assigned by the
		/// database on insert, so a new seller has no meaningful Id until it is saved.
		/// </summary>
		[MapField("ExternalSellerId")]
		[PrimaryKey]
		[Identity]
        /// <summary>
        /// Ид продавца
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Наименование продавца
        /// </summary>
		public string Name { get; set; }
		
        /// <summary>
        /// Адрес
        /// </summary>
        public string Address { get; set; }
		/// <summary>
		/// The whole ExternalSellerData object goes through SerializationMapper into a single
		/// field, so its properties are not separate columns and cannot be queried one by one.
		/// </summary>
		[MemberMapper(typeof(SerializationMapper))]
        /// <summary>
        /// Расширенные свойства
        /// </summary>
        public ExternalSellerData ExtendedData { get; set; }
    }

    /// <summary>
    /// Расширенные свойства продавца карт
    /// </summary>
    public class ExternalSellerData
    {
        /// <summary>
        /// Ид точки обслуживания, для которого реализуются карты
        /// </summary>
        public int ServicePointId { get; set; }
        /// <summary>
        /// Ид вида карты
        /// </summary>
        public int CardTypeId { get; set; }
        /// <summary>
        /// Префикс для генерации
        /// </summary>
        public string GeneratePrefix{ get; set; }
        /// <summary>
        /// Длина процессинг-номера карт
        /// </summary>
        public int GenerateLength{ get; set; }
        /// <summary>
        /// Алгоритм для генерации
        /// </summary>
        public CardGenerrateAlgorithm GenerateAlgorithm { get; set; }
        /// <summary>
        /// Дополнительные свойства для драйверов
        /// </summary>
        public string AdditionalInfo { get; set; }
    }
}
