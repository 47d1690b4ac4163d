namespace Belvinix.Core.SkiLease
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Сообщение для отображения цены услуги для примера.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://cytebex.ru/ski2")] //WCF
    public struct PriceExample
    {
        [DataMember]
        public string Description;

        /// <summary>
        /// Price is display text rather than a number, so no arithmetic can be done on it.
        /// </summary>
        [DataMember]
        public string Price;
    }
}
