/*
 * Wraps the license server contract for a client process. Each call opens a fresh
 * LicenseServerClient, runs one remote operation, disposes it, and reports its stages through
 * ServerOperation. Connect must come first: it logs in with the machine name, stores the session
 * id and starts a five-minute echo timer. The public methods then pass that stored session id to
 * the explicit ISoftwareLicenseServer implementations, which all go through Execute.
 * RequireLicense and RequireModule cache the last successful License and Module, and Logout clears
 * them with the session id under the lock that Connect uses.
 */
using System;
using System.Threading;
using ALVITIA.License.Core.Server.Contracts;
using ALVITIA.License.Core.Server.Results;

namespace ALVITIA.License.Core.Client
{
    /// <remarks>ClientWorker by default is not static caused of suggestions on using non-static classes in WCF services</remarks>
    public class ClientWorker : ISoftwareLicenseServer
    {
        #region Fields
        /// <summary>
        /// Guards _sessionId during Connect and Logout. The SessionId getter takes it too, which
        /// works inside Connect because Monitor locks are reentrant on the same thread.
        /// </summary>
        private readonly object _connectSyncRoot = new object();
        /// <summary>
        /// Taken from the assembly that defines ISoftwareLicenseServer, so ValidateServer compares
        /// the contract library's version, not the host application's.
        /// </summary>
        private readonly Version _clientVersion;
        /// <summary>
        /// Created only by a successful Connect and disposed by Disconnect; while it exists it
        /// calls SendEcho every five minutes.
        /// </summary>
        private Timer _echoTimer;
        /// <summary>
        /// Null until Connect succeeds and again after Logout; Connect and SendEcho test it for
        /// null to decide whether a session exists.
        /// </summary>
        private string _sessionId;
        #endregion

        #region Constructor
        public ClientWorker(string url)
        {
            Url = url;
            _clientVersion = typeof (ISoftwareLicenseServer).Assembly.GetName().Version;
        }
        #endregion

        #region Properties
        public SoftwareLicense License { get; private set; }
        public Module Module { get; private set; }
        
        public string Url { get; private set; }
        public string SessionId
        {
            get
            {
                lock (_connectSyncRoot)
                {
                    return _sessionId;
                }
            }
        }
        /// <summary>
        /// A new proxy for every call; Execute disposes it after the single operation, so no
        /// channel is kept between calls.
        /// </summary>
        private LicenseServerClient GetClient()
        {
            var client = new LicenseServerClient(Url);
            return client;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised on the calling thread, or on a thread-pool thread for timer-driven echo calls, so
        /// handlers cannot assume a particular thread.
        /// </summary>
        public event EventHandler<ServerOperationEventArgs> ServerOperation;
        #endregion

        #region ServerOperation
        /// <summary>
        /// Turns exceptions into results. Stages are Before, then After when the result reports
        /// Success or Error with its Message, and always Finally. If creating, calling or disposing
        /// the client throws, Error carries the inner exception's message plus the exception, and
        /// the caller gets a new R with Success false and the outer exception's message. A failure
        /// in the client constructor skips Before, and a throw from Dispose follows After with
        /// Error. This is why R needs a parameterless constructor and settable Success and Message.
        /// </summary>
        private R Execute<R>(ServerOperationType operationType, Func<LicenseServerClient, R> func) where R : ResultBase, new()
        {
            try
            {
                using (var c = GetClient())
                {
                    OnServerOperation(operationType, OperationStage.Before, string.Empty);
                    var resualt = func(c);
                    OnServerOperation(operationType, resualt.Success ? OperationStage.After : OperationStage.Error, resualt.Message);
                    
                    return resualt;
                }
            }
            catch(Exception e)
            {
                OnServerOperation(operationType, OperationStage.Error, (e.InnerException ?? e).Message, e);
                return new R {Success = false, Message = e.Message};
            }
            finally
            {
                OnServerOperation(operationType, OperationStage.Finally, string.Empty);
            }
        }
        /// <summary>
        /// Builds event args only when a handler is attached.
        /// </summary>
        private void OnServerOperation(ServerOperationType operationType, OperationStage operationStage, string message, Exception exception = null)
        {
            if (ServerOperation != null)
            {
                ServerOperation(this, new ServerOperationEventArgs(operationType, operationStage, message, exception));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// While a session exists, a second call returns a new default ResultBase without
        /// contacting the server. The lock makes concurrent callers log in only once. The first
        /// echo fires five minutes after login, then every five minutes.
        /// </summary>
        public ResultBase Connect()
        {
            lock (_connectSyncRoot)
            {
                if (SessionId != null)
                    return new ResultBase();


                var result = ((ISoftwareLicenseServer)this).Login(Environment.MachineName);
                if (result.Success)
                {
                    _sessionId = result.SessionId;
                    _echoTimer = new Timer(SendEcho, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));
                }
                return result;
            }
        }
        /// <summary>
        /// Timer callback; the Echo result is discarded, though Execute still raises
        /// ServerOperation for it.
        /// </summary>
        private void SendEcho(object state)
        {
            if (SessionId != null)
            {
                ((ISoftwareLicenseServer)this).Echo(SessionId);
            }
        }

        /// <summary>Validate client version with server version</summary>
        /// <param name="message">avalid when false return value. not using when true return value.</param>
        public bool ValidateServer(out string message)
        {
            var versionResult = Version();

            if (!versionResult.Success)
            {
                message = versionResult.Message;
                return false;
            }

            // Compares against the ClientVersion the server returns, not its ServerVersion. On
            // mismatch the message is formatted with the local version, the returned client
            // version and the server version, in that order.
            var result = _clientVersion == versionResult.ClientVersion;
            message = result ? string.Empty : string.Format(Properties.Resources.ClientWorker_ValidateServer_WrongVersions,
                _clientVersion,
                versionResult.ClientVersion,
                versionResult.ServerVersion);
            return result;
        }
        /// <summary>
        /// Stops the echo timer before logging out. With no session it returns true without a
        /// server call; otherwise it returns only whether Logout succeeded.
        /// </summary>
        public bool Disconnect()
        {
            if (_echoTimer != null)
            {
                _echoTimer.Dispose();
                _echoTimer = null;
            }

            if (SessionId == null)
                return true;

            return ((ISoftwareLicenseServer)this).Logout(SessionId).Success;
        }
        /// <summary>
        /// Keeps License only on success, so a failed request leaves the previously obtained
        /// license in place; before Connect the session id passed is null.
        /// </summary>
        public RequireLicenseResult RequireLicense(string product)
        {
            var result = ((ISoftwareLicenseServer)this).RequireLicense(SessionId, product);
            if (result.Success)
                License = result.License;
            return result;
        }
        /// <summary>
        /// Same pattern as RequireLicense: Module is replaced only when the result reports success.
        /// </summary>
        public RequireModuleResult RequireModule(string module)
        {
            var result = ((ISoftwareLicenseServer)this).RequireModule(SessionId, module);
            if (result.Success)
                Module = result.Module;
            return result;
        }
        public GetPacketResult GetPacket(string code)
        {
            var result = ((ISoftwareLicenseServer)this).GetPacket(SessionId, code);
            return result;
        }
        public IncrementPacketResult IncrementPacket(Guid packetGuid)
        {
            var result = ((ISoftwareLicenseServer)this).IncrementPacket(SessionId, packetGuid);
            return result;
        }
        /// <summary>
        /// Looks up the packet by code and increments it in one server call through
        /// GetAndIncrementPacket, instead of GetPacket followed by IncrementPacket.
        /// </summary>
        public IncrementPacketResult IncrementPacket(string code)
        {
            var result = GetAndIncrementPacket(SessionId, code);
            return result;
        }
        #endregion
        
        #region ISoftwareLicenseServer
        LoginResult ISoftwareLicenseServer.Login(string hostName)
        {
            return Execute(ServerOperationType.Login, c => c.Login(hostName));
        }
        /// <summary>
        /// Clears the cached session, license and module inside the lambda, so this happens only
        /// after a client was created. The sessionId argument still holds the id being closed.
        /// Because the fields are already cleared, a failed logout still leaves this worker without
        /// a session.
        /// </summary>
        ResultBase ISoftwareLicenseServer.Logout(string sessionId)
        {
            return Execute(ServerOperationType.Logout, c =>
            {
                lock (_connectSyncRoot)
                {
                    _sessionId = null;
                    License = null;
                    Module = null;
                    return c.Logout(sessionId);
                }
            });
        }
        RequireLicenseResult ISoftwareLicenseServer.RequireLicense(string sessionId, string productCode)
        {
            return Execute(ServerOperationType.RequireLicense, c => c.RequireLicense(sessionId, productCode));
        }
        RequireModuleResult ISoftwareLicenseServer.RequireModule(string sessionId, string moduleCode)
        {
            return Execute(ServerOperationType.RequireModule, c => c.RequireModule(sessionId, moduleCode));
        }
        IncrementPacketResult ISoftwareLicenseServer.IncrementPacket(string sessionId, Guid packetGuid)
        {
            return Execute(ServerOperationType.IncrementPacket, c => c.IncrementPacket(sessionId, packetGuid));
        }
        /// <summary>
        /// Public rather than an explicit implementation, so callers can pass any session id; its
        /// events are reported as IncrementPacket.
        /// </summary>
        public IncrementPacketResult GetAndIncrementPacket(string sessionId, string code)
        {
            return Execute(ServerOperationType.IncrementPacket, c => c.GetAndIncrementPacket(sessionId, code));
        }
        public VersionResult Version()
        {
            return Execute(ServerOperationType.Version, c => c.Version());
        }
        /// <summary>
        /// Called by SendEcho; returns a RequireLicenseResult as the contract declares.
        /// </summary>
        RequireLicenseResult ISoftwareLicenseServer.Echo(string sessionId)
        {
            return Execute(ServerOperationType.Echo, c=>c.Echo(sessionId));
        }
        GetPacketResult ISoftwareLicenseServer.GetPacket(string sessionId, string code)
        {
            return Execute(ServerOperationType.GetPacket, c => c.GetPacket(sessionId, code));
        }
        #endregion
    }
}
