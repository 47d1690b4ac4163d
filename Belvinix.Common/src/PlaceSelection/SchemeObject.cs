using System;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="SchemeObject" />
	/// </summary>
	[Serializable]
	[DataContract]
	[KnownType(typeof(SchemePlace))]
	[KnownType(typeof(Scheme))]
	public class SchemeObject : ICloneable
	{
		/// <summary>
		/// Gets or sets the Id
		/// </summary>
		[DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the ParentId
		/// </summary>
		[DataMember]
		public int? ParentId { get; set; }

		/// <summary>
		/// Gets or sets the Title
		/// </summary>
		[DataMember]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the Type
		/// </summary>
		[DataMember]
		public SchemeObjectType Type { get; set; }

		/// <summary>
		/// Gets or sets the Draw
		/// </summary>
		[DataMember]
		public SchemeObjectDrawDescription Draw { get; set; }

		/// <summary>
		/// Gets or sets the Layer
		/// </summary>
		public int Layer { get; set; }

		/// <summary>
		/// Gets or sets the PlaceTypeId
		/// </summary>
		[DataMember]
		public int PlaceTypeId { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemeObject"/> class.
		/// </summary>
		public SchemeObject()
		{
		}
		/// <summary>
		/// Shallow field copy. Draw is deep-copied so the two objects do not share drawing data.
		/// Layer is not copied.
		/// </summary>
		protected SchemeObject(SchemeObject orig)
		{
			Id = orig.Id;
			ParentId = orig.ParentId;
			Title = orig.Title;
			Type = orig.Type;
			PlaceTypeId = orig.PlaceTypeId;
			// DeepCopy returns null for a null Draw.
			Draw = orig.Draw.DeepCopy();
		}


		/// <summary>
		/// The Clone
		/// </summary>
		/// <returns>The <see cref="object"/></returns>
		public virtual object Clone()
		{
			// Uses the runtime type's serialization, so subclasses are copied in full.
			return this.DeepCopy();
		}

		/// <summary>
		/// The SimpleClone
		/// </summary>
		/// <returns>The <see cref="SchemeObject"/></returns>
		public virtual SchemeObject SimpleClone()
		{
			// Always builds a plain SchemeObject. Subclass fields such as PlaceId or Status are
			// dropped.
			return new SchemeObject(this);
		}

		/// <summary>
		/// Defines the <see cref="String" />
		/// </summary>
		/// <returns>The <see cref="string"/>The <see />.</returns>
		public override string ToString()
		{
			// A missing ParentId is printed as an empty string.
			return $"Id : {Id.ToString()}, ParentId : {(ParentId.HasValue == false ? "" : ParentId.Value.ToString())}, " +
				$"Type : {Type.ToString()}, Layer : {Layer.ToString()}";
		}
	}
}
