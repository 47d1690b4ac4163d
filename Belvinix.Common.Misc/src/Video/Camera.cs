/*
 * Describes a video camera as an editable object whose abstract properties are implemented by
 * types BLToolkit generates, with a server back-reference excluded from XML.
 */
using System.Xml.Serialization;

using BLToolkit.EditableObjects;
using BLToolkit.TypeBuilder;

namespace Belvinix.Common.Misc.Video
{
    [XmlType("abstract:" + "Camera")]
    public abstract class Camera : EditableObject<Camera>
    {
        public abstract int CameraId { get; set; }
        public abstract int GeographyId { get; set; }
        public abstract string Name { get; set; }

        [InstanceType(typeof(InstancedEditableValue<VideoServer>))]
        [XmlIgnore]
        public VideoServer Server { get; set; }
    }
}
