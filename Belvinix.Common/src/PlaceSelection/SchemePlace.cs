using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="SchemePlace" />
	/// </summary>
	[Serializable]
	[DataContract]
	public class SchemePlace : SchemeObject, IHasPlaceStatus
	{
		/// <summary>
		/// Gets or sets the Status
		/// Значение статуса из класа PlaceType
		/// </summary>
		[DataMember]
		public PlaceStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the PlaceTypeName
		/// Название сектора
		/// </summary>
		[DataMember]
		public string PlaceTypeName { get; set; }

		/// <summary>
		/// Gets or sets the PlaceId
		/// Id  из БЗ где хранится помещь
		/// </summary>
		[DataMember]
		public int PlaceId { get; set; }

		/// <summary>
		/// Gets or sets the Cost
		/// Dummy никуда не нужен .
		/// </summary>
		[DataMember]
		public decimal? Cost { get; set; }

		/// <summary>
		/// The Clone
		/// </summary>
		/// <returns>The <see cref="object"/></returns>
		public override object Clone()
		{
			// Copies the full SchemePlace, including Status, PlaceId and Cost.
			return DeepCopyExtensions.DeepCopy<SchemePlace>(this);
		}

		public override string ToString()
		{
			// Layer and ParentId are left out here, unlike in the base ToString.
			return
				$"Id : {Id.ToString()}; PlaceId : {PlaceId.ToString()}; Status : {Status.ToString()}";
		}
	}
}
