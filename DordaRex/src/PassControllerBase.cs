/*
 * Abstract base for pass controllers: it implements IPassController by declaring every member
 * abstract except Version and the parameterless Setup.
 */
using System;
using System.ServiceModel;
using DordaRex.ControlCommunication;

namespace DordaRex
{
    public abstract class PassControllerBase : IPassController
    {
        /// <summary>
        /// GetType gives the runtime type, so this reports the derived library's assembly version
        /// rather than this base's.
        /// </summary>
        public virtual Version Version { get { return GetType().Assembly.GetName().Version; } }

        public abstract void Dispose();
        public abstract Hardware.IComputer GetComputer();
        public abstract object GetPassContext(UnifiedPass inPass);
        public abstract void TryAccess(UnifiedPass inPass);
        public abstract bool TryConnect();
        public abstract DateTime GetTime();
        /// <summary>
        /// Non-virtual no-op meeting the obsolete interface member; subclasses supply Setup(Action)
        /// instead.
        /// </summary>
        public void Setup() { }
        public abstract IControlCommunicationConfig GetCtrlCommConfig(out SecurityMode outWcfSecurity);
        public abstract void Setup(Action callParentSetup);
        public abstract void InsertEvent(Hardware.HardwareEvent inEvent);
    }
}
