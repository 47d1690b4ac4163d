using System;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using BLToolkit.Validation;
using DordaRex.ControlCommunication;
using System.Xml.Serialization;
using System.Xml;

namespace Belvinix.Common.Misc.ControlCommunication {
    /// <summary>
    /// dash config item dl
    /// </summary>
    [XmlType("abstract:DashConfigItem")]
    public abstract class DashConfigItem : EditableObject<DashConfigItem>, IControlCommunicationConfig
    {

        /// <summary>
        /// Выполняемый модуль
        /// </summary>
        [Parameter(SkiModule.BelvinixServer)]
        [XmlIgnore]
        public abstract SkiModule Module { get; set; }

        
        /// <summary>
        /// caption
        /// </summary>
        public abstract string Caption { get; set; }

        /// <summary>
        /// host
        /// </summary>
        public abstract string Host { get; set; }


        /// <summary>
        /// Порт
        /// </summary>
        [Parameter(43210)]
        public abstract int Port { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [Parameter("ControlService")]
        public abstract string Name { get; set; }

        /// <summary>
        /// Выполняемый модуль - это расширение, потому что мы не можем задавать
        /// параметр по умолчанию для перечисления - он будет неверно создан.
        /// </summary>
        [XmlElement("Module")] public string ModuleString
        {
            // Module is XML-ignored, so this text form is what gets serialised under the "Module"
            // element.
            get { return Module.ToString(); }
            set
            {
                SkiModule module;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings, including
                // numbers that match no named member.
                if (Enum.TryParse(value, out module))
                {
                    Module = module;
                }
                else
                {
                    // Null, empty or unrecognised text maps to Unknown rather than throwing, so a
                    // bad config entry still loads.
                    Module = SkiModule.Unknown;
                }
                // Accepts the change at once, so setting Module through deserialisation does not
                // leave the object marked dirty.
                AcceptMemberChanges("Module");
            }
        }

        /// <summary>
        /// Url
        /// </summary>
        [XmlIgnore]
        public string Url
        {
            get
            {
                return string.Format("net.tcp://{0}:{1}/{2}", Host, Port, Name);
            }
        }
    }
}
