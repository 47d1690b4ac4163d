/*
 * Writes objects mapped by BLToolkit into an XmlDocument. BeginMapping on the document mapper
 * reads the source field names, adds an XML declaration to an empty document, creates an element
 * named after the source type's table name, and hands every value to an XmlNodeMapper rooted at
 * that element. The node mapper writes scalar values as attributes and other values as child
 * elements, recursing through the mapping schema for nested objects and lists. BeginMapping must
 * run before any SetValue or GetOrdinal call, since it sets the field names and the root mapper.
 */
using System;
using System.Collections;
using System.Xml;

using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.EditableObjects;

namespace Belvinix.Core.Data.Model.Export
{
	public class XmlDocumentMapper : MapDataDestinationBase, IMapDataDestinationList, ISupportMapping
	{
		private string[] _fieldNames;
		private XmlNodeMapper _root;
		public XmlDocumentMapper() : this(new XmlDocument())
		{
			
		}

		// ReSharper disable once InconsistentNaming
		public XmlDocumentMapper(XmlDocument dest)
		{
            Destination = dest;
		}


		public XmlDocument Destination { get; private set; }

        public override Type GetFieldType(int index)
        {
            return null;
		}

		public override int GetOrdinal(string name)
		{
			// Needs _fieldNames from BeginMapping; an unknown name gives -1.
			return Array.IndexOf(_fieldNames, name);
		}

		#region Destination Overrides

        public override void SetValue(object o, int index, object value)
        {
			SetValue(o, _fieldNames[index], value);
		}

		public override void SetValue(object o, string name, object value)
		{
			// The root mapper is passed as the object, so its own element receives the value.
			_root.SetValue(_root, name, value);
		}

        #endregion

		protected static XmlElement CreateElement(XmlDocument doc, string name)
		{
            return doc.CreateElement(ReplaceBadSymbols(name));
		}

		/// <summary>
		/// Generic CLR type names contain a backtick, as in List`1, which is not allowed in an XML
		/// element name.
		/// </summary>
		protected static string ReplaceBadSymbols(string name)
		{
			return name.Replace('`', '_');
		}

		#region IMapDataDestinationList Members

		void IMapDataDestinationList.InitMapping(InitContext initContext)
		{
 
		}

		IMapDataDestination IMapDataDestinationList.GetDataDestination(InitContext initContext)
		{
			return this;
		}

		object IMapDataDestinationList.GetNextObject(InitContext initContext)
		{
			return this;
		}

		void IMapDataDestinationList.EndMapping(InitContext initContext)
		{
 
		}

		#endregion

		#region ISupportMapping Members
		private MappingSchema _mappingSchema;

		void ISupportMapping.BeginMapping(InitContext initContext)
		{
			_mappingSchema = initContext.MappingSchema;

			_fieldNames = new string[initContext.DataSource.Count];

			for (var i = 0; i < _fieldNames.Length; i++)
			{
				_fieldNames[i] = initContext.DataSource.GetName(i);
			}

            if (Destination.HasChildNodes == false)
            {
                Destination.AppendChild(Destination.CreateXmlDeclaration("1.0", "UTF-8", null));
            }

			var name = initContext.MappingSchema.MetadataProvider.GetTableName(initContext.SourceObject.GetType(), null, out _);

			// The first root element becomes the document element; later calls append further
			// roots under it, so several mappings can share one document.
			var root = CreateElement(Destination, name);
			(Destination.DocumentElement ?? (XmlNode)Destination).AppendChild(root);

			_root = new XmlNodeMapper(Destination, root);

			(_root as ISupportMapping).BeginMapping(initContext);
		}

		void ISupportMapping.EndMapping(InitContext initContext)
		{
			
		}
		#endregion

        public class XmlNodeMapper : MapDataDestinationBase, ISupportMapping, IMapDataDestinationList
        {
            private string[] _fieldNames;
			private XmlNodeMapper[] _nodes;
			private MappingSchema _mappingSchema;
			private XmlDocument _document;

            public XmlElement Destination { get; private set; }

			public XmlNodeMapper(XmlDocument document, XmlElement dest)
            {
                Destination = dest;
				this._document = document;
            }

			#region ISupportMapping Members

			void ISupportMapping.BeginMapping(InitContext initContext)
			{
				// Field names come from whichever source is being mapped and are refreshed on each
				// call.
				_fieldNames = new string[initContext.DataSource.Count];
				_mappingSchema = initContext.MappingSchema;
				_nodes = new XmlNodeMapper[initContext.DataSource.Count];

				for (var i = 0; i < _fieldNames.Length; i++)
				{
					_fieldNames[i] = initContext.DataSource.GetName(i);
				}
			}

			void ISupportMapping.EndMapping(InitContext initContext)
			{

			}

			#endregion

            public override Type GetFieldType(int index)
            {
                return null;
            }

            public override int GetOrdinal(string name)
            {
                return _fieldNames == null ? -1 : Array.IndexOf(_fieldNames, name);
            }

            public override void SetValue(object o, int index, object value)
            {
                SetValue(o, _fieldNames[index], value);
            }

            public override void SetValue(object o, string name, object value)
            {
				// The target element comes from o, not from this mapper's Destination:
				// GetNextObject returns child node mappers as the objects, and this mapper writes
				// into them using its own field names and schema.
				var parent = ((XmlNodeMapper)o).Destination as XmlElement;

                // A null value adds nothing, neither an attribute nor an element.
                if (value == null)
                    return;

                if (TypeHelper.IsScalar(value.GetType()))
                {
                    parent.SetAttribute(name, _mappingSchema.ConvertToString(value));
                }
                else
                {
                    // A non-scalar value becomes a child element named after the field. A
                    // collection maps each of its items into that element as a list; anything else
                    // is mapped as a single object with the new node as destination.
                    var e = CreateElement(_document, name);
					var n = new XmlNodeMapper(_document, e);
                    
					parent.AppendChild(e);

					if (value is IEnumerable)
					{
						_mappingSchema.MapSourceListToDestinationList(new EnumeratorMapper((value as IEnumerable).GetEnumerator()), n);
					}
					else
					{
                        _mappingSchema.MapSourceToDestination(_mappingSchema.GetDataSource(value), value, n, n);
					}
                }
            }

			#region IMapDataDestinationList Members

			void IMapDataDestinationList.InitMapping(InitContext initContext)
			{

			}

			IMapDataDestination IMapDataDestinationList.GetDataDestination(InitContext initContext)
			{
				return _first = this;
			}

			object IMapDataDestinationList.GetNextObject(InitContext initContext)
			{
				// Each list item gets its own element under this mapper's element, named after the
				// item's table name. BeginMapping reruns on this mapper so the field names match
				// the current item's source before its values are set.
				var name = initContext.MappingSchema.MetadataProvider.GetTableName(initContext.SourceObject.GetType(), null, out _);
				var node = new XmlNodeMapper(_document, CreateElement(_document, name));

				(this as ISupportMapping).BeginMapping(initContext);

				Destination.AppendChild(node.Destination);

				return node;
			}

			void IMapDataDestinationList.EndMapping(InitContext initContext)
			{

			}
			#endregion

			private XmlNodeMapper _first;
        }
	}
}
