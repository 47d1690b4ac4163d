/*
 * Starts a control service on a free loopback port with no security, connects a duplex WCF client
 * that acts as a dashboard, and checks that a broadcast message arrives at the dashboard's
 * callback unchanged. The service's ClientConnected handler does the sending, so the message goes
 * out only after the client's Subscribe call reaches the service. The test thread meanwhile blocks
 * on the dashboard's event.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using ALVITIA.Common.ControlService;
using ALVITIA.Common.Log;
using Xunit;

namespace Belvinix.Tests.Alvitia
{
    public class ControlServiceTests
    {
        private class Dashboard : IControlServiceCallback
        {
            /// <summary>
            /// Set by the callback so the test thread can wait for a message. Message is written
            /// before Set, so it can be read once Wait returns true.
            /// </summary>
            public readonly ManualResetEventSlim Received = new ManualResetEventSlim();
            public ControlMessage Message;

            public void MonitorInfo(ControlMessage message)
            {
                Message = message;
                Received.Set();
            }
        }

        /// <summary>
        /// Binds a listener to port 0 so the system picks a free port, reads that port, then
        /// releases it for the service to take.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ConnectedDashboardReceivesMessages()
        {
            var service = new ControlServiceManager(new SimpleLogger(), "localhost", "ControlService", FreePort()) { Security = SecurityMode.None, Enabled = true };
            service.ClientConnected += _ =>
            {
                var message = new ControlMessage(ControlServiceManager.MAIN_DASH_ID, "Касса");
                message.Infos.Add(new ControlInfo(DateTime.Now, ControlStatus.OK, "Кол-во продаж: 3"));
                service.SendMonitorInfoAll(message);
            };
            service.Start();
            var dashboard = new Dashboard();
            var factory = new DuplexChannelFactory<IControlService>(new InstanceContext(dashboard), new NetTcpBinding(SecurityMode.None), service.Url);
            try
            {
                factory.CreateChannel().Subscribe();
                // A ten second bound: if nothing arrives, Wait returns false and the test fails
                // instead of hanging.
                Assert.True(dashboard.Received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("Касса", dashboard.Message.Caption);
                Assert.Equal("Кол-во продаж: 3", dashboard.Message.Infos[0].Text);
            }
            finally
            {
                // The client channels are aborted at once, without a closing exchange, before the
                // service itself is stopped.
                factory.Abort();
                service.Stop();
            }
        }
    }
}
