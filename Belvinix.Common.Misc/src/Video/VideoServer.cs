/*
 * Describes a video server, its connection settings and its cameras, as an editable object whose
 * abstract members are generated by BLToolkit.
 */
using System.Xml.Serialization;

using BLToolkit.EditableObjects;

namespace Belvinix.Common.Misc.Video
{
    [XmlType("abstract:" + "VideoServer")]
    public abstract class VideoServer : EditableObject<VideoServer>
    {
        public VideoServer()
        {
            // Any change to the camera list reassigns Server on every camera, restoring the
            // back-reference that Camera keeps out of XML.
            Cameras.ListChanged += (o, e) => Cameras.ForEach(o2 => o2.Server = this);
        }

        public abstract string Name { get; set; }

        public abstract string Host { get; set; }

        public abstract int Port { get; set; }

        public abstract string User { get; set; }

        public abstract string Password { get; set; }

        public abstract EditableList<Camera> Cameras { get; set; }
    }
}
