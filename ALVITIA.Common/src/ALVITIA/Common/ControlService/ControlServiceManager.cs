/*
 * Hosts this single WCF service instance on a net.tcp endpoint that panels call to subscribe. Each
 * subscription stores the caller's callback channel and raises ClientConnected. SendMonitorInfoAll
 * pushes a message to every stored channel and drops any channel whose call throws. Calls can
 * arrive on several threads at once, so _clients is only touched under its lock.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ALVITIA.Common.Log;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    /// Служба контроля (net.tcp://host:port/name): принимает подписки панелей мониторинга и рассылает им сообщения
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ControlServiceManager : IControlService
    {
        /// <summary>
        /// Идентификатор основного объекта панели
        /// </summary>
        public const int MAIN_DASH_ID = 0;

        private readonly ISimpleLogger _log;
        private readonly List<IControlServiceCallback> _clients = new List<IControlServiceCallback>();
        private ServiceHost _host;

        public ControlServiceManager(ISimpleLogger log, string host, string name, int port)
        {
            _log = log;
            Url = string.Format("net.tcp://{0}:{1}/{2}", host, port, name);
        }

        public string Url { get; private set; }

        /// <summary>
        /// Read only when Start builds the binding, so it must be set beforehand to take effect.
        /// </summary>
        public SecurityMode Security { get; set; }

        public bool Enabled { get; set; }

        /// <summary>
        /// Подключился клиент
        /// </summary>
        public event Action<IControlServiceCallback> ClientConnected;

        public void Start()
        {
            // Nothing happens when the service is disabled or a host is already running, so
            // repeated calls to Start are harmless.
            if (!Enabled || _host != null)
                return;
            _host = new ServiceHost(this);
            _host.AddServiceEndpoint(typeof(IControlService), new NetTcpBinding(Security), Url);
            _host.Open();
            _log.ToLog(this, "Start", "Служба контроля запущена: {0}", Url);
        }

        public void Stop()
        {
            if (_host == null)
                return;
            _host.Abort();
            _host = null;
            lock (_clients)
                _clients.Clear();
        }

        /// <summary>
        /// Отправляет сообщение всем клиентам; отключившиеся удаляются
        /// </summary>
        public void SendMonitorInfoAll(ControlMessage message)
        {
            IControlServiceCallback[] clients;
            lock (_clients)
                clients = _clients.ToArray();
            foreach (var client in clients)
            {
                try
                {
                    client.MonitorInfo(message);
                }
                catch (Exception e)
                {
                    _log.ToLog(this, "SendMonitorInfoAll", e.Message);
                    lock (_clients)
                        _clients.Remove(client);
                }
            }
        }

        void IControlService.Subscribe()
        {
            var client = OperationContext.Current.GetCallbackChannel<IControlServiceCallback>();
            lock (_clients)
                _clients.Add(client);
            // Raised after the client is added, so the handler may send it an initial message.
            ClientConnected?.Invoke(client);
        }
    }
}
