using System;
using System.ServiceModel;
using DordaRex.ControlCommunication;

namespace DordaRex
{
    /// <summary>
    /// Contract each controller driver implements; the host calls these to connect, check passes,
    /// read time and log events.
    /// </summary>
    public interface IPassController : IDisposable
    {
        Version Version { get; }                                    // [for Service]
        Hardware.IComputer GetComputer();                           // Все данные по компьютеру на котором будем работать
        object GetPassContext(UnifiedPass inPass);                  // Берет с карты дополнительные данные
        void TryAccess(UnifiedPass inPass);                         // Попробовать разрешить проход; [for Service]
        bool TryConnect();                                          // Установка соединения с контроллерами
        DateTime GetTime();                                         // Получение времени замка
        [Obsolete("Use Setup(Action callParentSetup) instead")]
        void Setup();                                               // Сервисное меню библиотеки
        void Setup(Action callParentSetup);                         // Специализация сервисного меню библиотеки
        void InsertEvent(Hardware.HardwareEvent inEvent);           // Вставка событий, если библиотека сама ведет журнал событий (замки) [for Service]
        /// <summary>
        /// Returns the communication settings and, through the out value, the WCF security mode to
        /// use with them.
        /// </summary>
        IControlCommunicationConfig GetCtrlCommConfig(out SecurityMode outWcfSecurity);
    }
}
