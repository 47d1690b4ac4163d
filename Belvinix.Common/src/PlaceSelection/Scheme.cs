using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="Scheme" />
	/// </summary>
	[Serializable]
	[DataContract]
	public class Scheme : SchemeObject, IHasObjects<SchemeObject>, IHasNextLayerObject<Scheme>, IHasPlaceStatus
	{
		/// <summary>
		/// Gets or sets the Status
		/// </summary>
		[DataMember]
		public PlaceStatus Status { get; set; }

		/// <summary>
		/// Gets or sets the PlaceTypeName
		/// </summary>
		[DataMember]
		public string PlaceTypeName { get; set; }

		/// <summary>
		/// Layer loading is wanted by default. It stops once NextLayerObject is set.
		/// </summary>
		private bool _needLoadNextLayerObject = true;
		private List<SchemeObject> _objects;
		private Scheme _nextLayerObject;

		/// <summary>
		/// Gets or sets the Objects
		/// </summary>
		[DataMember]
		public List<SchemeObject> Objects
		{
			get
			{
				if (_objects != null)
				{
					return _objects;
				}

				// With no objects of its own, the scheme shows the next layer's objects, or a
				// new empty list of its own.
				return NextLayerObject == null ? (_objects = new List<SchemeObject>()) : NextLayerObject.Objects;
			}
			set
			{
				_objects = value;
			}
		}

		/// <summary>
		/// Gets or sets the NextLayerObject
		/// </summary>
		public Scheme NextLayerObject
		{
			get
			{
				return _nextLayerObject;
			}
			set
			{
				_nextLayerObject = value;
				// Clearing own objects makes the getter delegate to the new layer.
				_objects = null;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether NeedLoadNextLayerObject
		/// </summary>
		public bool NeedLoadNextLayerObject
		{
			get
			{
				return _needLoadNextLayerObject && NextLayerObject == null;
			}
			set
			{
				_needLoadNextLayerObject = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Scheme"/> class.
		/// </summary>
		public Scheme()
		{
			this._objects = new List<SchemeObject>();
		}

		[OnDeserializing]
		private void OnDeserializingScheme(StreamingContext context)
		{
			_needLoadNextLayerObject = true;
		}

		private Scheme(Scheme orig) : base(orig)
		{
			// Shallow copy: a new list that holds the same SchemeObject instances. NextLayerObject
			// is not copied.
			Objects = orig.Objects != null ?  new List<SchemeObject>(orig.Objects) : new List<SchemeObject>();
		}

		/// <summary>
		/// The Clone
		/// </summary>
		/// <returns>The <see cref="object"/></returns>
		public override object Clone()
		{
			// Full copy by binary serialization, including the whole next layer chain.
			return DeepCopyExtensions.DeepCopy<Scheme>(this);
		}

		/// <summary>
		/// The SimpleClone
		/// </summary>
		/// <returns>The <see cref="Scheme"/></returns>
		public Scheme SimpleClone()
		{
			return new Scheme(this);
		}
	}
}
