/*
 * Gates application features against a remote licensing server through one shared instance. The
 * server address is read once from a storage table. When that address is empty, licensing counts
 * as disabled and nearly every check passes. A lazily built client connects, fetches the product
 * license and optionally acquires a module, and that module's features answer the module-based
 * feature properties. CheckLicense is the usual entry point: it connects, obtains or loads a
 * license, validates it, acquires the module, warns about risks and subscribes the caller's
 * callback to server operation events. SafeDisconnect tears the connection and subscription down,
 * and a later check rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using BLToolkit.Data;
using BLToolkit.Data.Linq;

using ALVITIA.License.Core;
using ALVITIA.License.Core.Client;
using ALVITIA.License.Core.Server.Results;

using NLog;

using Belvinix.Common.Misc.Extensions.System;

namespace Belvinix.Common.Misc
{
    public class SoftwareLicensing
    {
        /// <summary>
        /// Created on the first read of Client when licensing is enabled and reset to null by
        /// SafeDisconnect; every direct access to it happens under _syncRoot.
        /// </summary>
        private ClientWorker _client;

        /// <summary>
        /// NLog logger used by the static server-operation handler.
        /// </summary>
        private static readonly Logger _logger;

        /// <summary>
        /// Guards creation and teardown of _client.
        /// </summary>
        private static readonly object _syncRoot;

        /// <summary>
        /// Cached server address: null means not loaded yet, empty means loaded but absent.
        /// </summary>
        private string _url;

        /// <summary>
        /// Set by StartMonitoring and cleared by StopMonitoring; while it is non-null, each
        /// finished server operation is reported through it.
        /// </summary>
        private Action<string> _onApplicationExit;


        /// <summary>
        /// The logger and lock are assigned before Instance is constructed, so the instance can
        /// rely on both.
        /// </summary>
        static SoftwareLicensing()
        {
            _logger = LogManager.GetCurrentClassLogger();

            _syncRoot = new object();

            Instance = new SoftwareLicensing();
        }

        /// <summary>
        /// Private, so Instance is the only object of this class.
        /// </summary>
        private SoftwareLicensing()
        {
        }

        public static SoftwareLicensing Instance { get; private set; }

        /// <summary>
        /// Включена поддержка функций лицензирования (задан адрес сервера лицензирования).
        /// </summary>
        public bool IsEnabled
        {
            // Reads Url, so the first call may query the database.
            get { return !string.IsNullOrEmpty(Url); }
        }

        /// <summary>
        /// URL сервера лицензирования.
        /// </summary>
        public string Url
        {
            get
            {
                // The query runs only while nothing is cached; a missing row yields null here.
                if (_url == null)
                {
                    // Загружаем из БД.
                    _url =
                        new DataContext().GetTable<Storage>()
                            .Where(_ => _.Key == "DK.License.Server.Host").Select(_ => _.Object).FirstOrDefault();
                }
                // Storing an empty string marks the lookup as done, so a missing row is not
                // queried again and IsEnabled stays false from then on.
                if (_url == null)
                {
                    _url = string.Empty;
                }
                return _url;
            }
        }

        private ClientWorker Client
        {
            get
            {
                // Creating the client under the lock keeps concurrent first reads from building
                // two clients.
                lock (_syncRoot)
                {
                    // Returns null when licensing is disabled, so members that dereference Client
                    // need IsEnabled to be true first.
                    if (_client == null && IsEnabled)
                    {
                        _client = new ClientWorker(Url);
                        // The logging handler is attached once per client instance, at creation.
                        _client.ServerOperation += LogServerOperation;
                    }
                    return _client;
                }
            }
        }

        /// <summary>
        /// Failed operations are logged with their exception, and operations that end without an
        /// exception are logged too, both at Error level; an ended operation with an exception is
        /// logged only by the first branch.
        /// </summary>
        private static void LogServerOperation(object sender, ServerOperationEventArgs e)
        {
            if (e.Exception != null)
            {
                _logger.Error(e.Exception, "{0} {1}", e.OperationType, e.Message);
            }
            if (e.Stage == OperationStage.End && e.Exception == null)
            {
                _logger.Error("{0} {1}", e.OperationType, e.Message);
            }
        }

        /// <summary>
        /// Требуется запустить процедуру лицензирования продукта.
        /// </summary>
        public bool LicenseRequired
        {
            // Dereferences Client, so licensing must be enabled; stays true until a license has
            // been obtained on the current client.
            get { return Client.License == null; }
        }

        /// <summary>
        /// Set only by a successful RequireModule and not cleared by SafeDisconnect; CheckLicense
        /// compares its code to decide whether to reconnect.
        /// </summary>
        public Module Module { get; private set; }

        /// <summary>
        /// Касса - Аренда включена.
        /// </summary>
        public bool IsCashierLease
        {
            get { return IsModuleFeature("Lease"); }
        }

        /// <summary>
        /// Касса - расход денег включен.
        /// </summary>
        public bool IsCashierCashControl
        {
            get { return IsModuleFeature("CashControl"); }
        }

        /// <summary>
        /// Касса - поддержка терминалов включена.
        /// </summary>
        public bool IsCashierPosTerminal
        {
            // Uses the same module feature code as IsR2D2Visa.
            get { return IsModuleFeature("Visa"); }
        }

        /// <summary>
        /// Возможна обработка данных через администраторский интерфейс.
        /// </summary>
        public bool IsAdminProcessing
        {
            // Product features come from the license itself, not from the acquired module.
            get { return IsProductFeature("ExternalProcessing"); }
        }

        public bool IsInsurance { get { return IsProductFeature("Insurance"); } }

        public bool IsExtendedTariffication { get { return IsProductFeature("ExtendedTariffication"); } }

        public bool IsPlaceSell { get { return IsProductFeature("PlaceEditor"); } }

        /// <summary>
        /// Касса - продажа карт в R2D2 включена.
        /// </summary>
        public bool IsR2D2CanSellCard
        {
            get { return IsModuleFeature("CardSell"); }
        }

        /// <summary>
        /// Касса - поддержка монетоприемника включена.
        /// </summary>
        public bool IsR2D2Coin
        {
            get { return IsModuleFeature("Coin"); }
        }

        /// <summary>
        /// Касса - сдача монетоприемника включена.
        /// </summary>
        public bool IsR2D2CoinChange
        {
            get { return IsModuleFeature("CoinChange"); }
        }

        /// <summary>
        /// Касса - поддержка терминалов включена.
        /// </summary>
        public bool IsR2D2Visa
        {
            get { return IsModuleFeature("Visa"); }
        }

        /// <summary>
        /// Касса - сдача купюроприемника включена.
        /// </summary>
        public bool IsR2D2CashChange { get { return IsModuleFeature("CashChange"); } }

        /// <summary>
        /// Кол-во терминалов GatServer.
        /// </summary>
        public int GatInfoTerminalsCount
        {
            get
            {
                // With licensing disabled the count is unlimited (int.MaxValue); with licensing
                // enabled but no module or no TerminalCount feature, the count is 0.
                if (!IsEnabled)
                {
                    // Для совместимости.
                    return int.MaxValue;
                }
                var feature = GetModuleFeature("TerminalCount");
                if (feature == null)
                {
                    return 0;
                }
                return feature.GetInt();
            }
        }

        /// <summary>
        /// Кол-во терминалов TerminalService.
        /// </summary>
        public int TerminalServiceTerminalsCount
        {
            // Reads the same TerminalCount module feature as GatInfoTerminalsCount; the two differ
            // only in which module CheckLicense acquired.
            get
            {
                if (!IsEnabled)
                {
                    return int.MaxValue;
                }
                var feature = GetModuleFeature("TerminalCount");
                if (feature == null)
                {
                    return 0;
                }
                return feature.GetInt();
            }
        }

        /// <summary>
        /// Касса - поддержка продажи по схемам зала включена.
        /// </summary>
        public bool IsCashierSellPlacies
        {
            // Needs both the PlaceSell module feature and the PlaceEditor product feature; the
            // second check, with its own connect-and-validate pass, runs only if the first holds.
            get { return IsModuleFeature("PlaceSell") && IsProductFeature("PlaceEditor"); }
        }

        /// <summary>
        /// Asks the server for the license of a fixed product code; every path that needs the
        /// license object goes through here.
        /// </summary>
        private RequireLicenseResult GetLicense()
        {
            return Client.RequireLicense("SkiBelvinix2");
        }

        /// <summary>
        /// Получить текстовое описание лицензии.
        /// </summary>
        public string GetLicenseDescription()
        {
            var sb = new StringBuilder();
            // The module section appears only after RequireModule has succeeded.
            if (Module != null)
            {
                sb.AppendLine(CommonResources.SoftwareLicensing_GetLicenseDescription_AboutModule);
                sb.AppendLine(Module.ToString());
            }
            sb.AppendLine(CommonResources.SoftwareLicensing_GetLicenseDescription_AboutLicenseProduct);
            // Each call issues a fresh license request rather than reusing Client.License.
            var res = GetLicense();
            if (res.Success)
            {
                sb.AppendLine(res.License.ToString());
            }
            else
            {
                sb.AppendLine(CommonResources.SoftwareLicensing_GetLicenseDescription_ErrorGettingLicense + res.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// SafeDisconnect swallows every exception, so finalization cannot throw from here.
        /// </summary>
        ~SoftwareLicensing()
        {
            SafeDisconnect();
        }

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        public void SafeDisconnect()
        {
            try
            {
                // StopMonitoring reads Client, which creates a client if none exists and licensing
                // is enabled; that client is then disconnected below.
                StopMonitoring();

                lock (_syncRoot)
                {
                    if (_client != null)
                    {
                        _client.Disconnect();
                        _client = null;
                    }
                }
            }
            catch {}
        }

        /// <summary>
        /// Соединиться с сервером.
        /// </summary>
        /// <param name="message"></param>
        private bool Connect(out string message)
        {
            // The message comes from whichever step failed; on success it is what ValidateServer
            // returned.
            var connectResult = Client.Connect();
            if (!connectResult.Success)
            {
                message = connectResult.Message;
                return false;
            }
            if (!Client.ValidateServer(out message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Запрос лицензии.
        /// </summary>
        public bool GetLicense(out string message)
        {
            // Flattens the server result into a bool and message; the message carries the server
            // text even on success.
            var res = GetLicense();
            message = res.Message;
            return res.Success;
        }

        /// <summary>
        /// Проверяет лицензию на валидность по датам окончания.
        /// </summary>
        public bool IsLicenseValid(out string message)
        {
            // Нет сервера
            if (Client == null)
            {
                // Client is null only when licensing is disabled.
                message = CommonResources.SoftwareLicensing_NoServerConnection;
                return false;
            }

            if (Client.License == null)
            {
                // When the client holds no license, a license is requested and Client.License is
                // read again; a successful request that still leaves it null means the server has
                // no license for the product.
                if (!GetLicense(out message))
                {
                    return false;
                }
                // По прежнему пустая. Значит на сервере нет лицензии.
                if (Client.License == null)
                {
                    message = CommonResources.SoftwareLicensing_IsLicenseValid_NoProductLicense;
                    return false;
                }
            }

            // Compares dates only, so a license whose EndTime falls at any hour today is still
            // valid and fails from the next day on; a null EndTime never expires.
            if (Client.License.EndTime != null
                && Client.License.EndTime.Value.Date
                 < DateTimeExtensions.Now.Date)
            {
                message = string.Format(CommonResources.SoftwareLicensing_IsLicenseValid_LicenseEnded,
                    Client.License.EndTime.Value);
                return false;
            }

            message = string.Empty;
            return true;
        }

        public bool IsLicenseRisk(out string message)
        {
            // An invalid license counts as a risk, and its validity message is passed through.
            if (!IsLicenseValid(out message))
            {
                return true;
            }

            var sb = new StringBuilder();
            if (Client.License.EndTime != null)
            {
                // Whole-day difference of the date parts: ending today gives 0 and ending in ten
                // days gives 10, and both warn; 11 or more days does not.
                var daysleff = (Client.License.EndTime.Value.Date - DateTimeExtensions.Now.Date).TotalDays;
                if (daysleff < 11)
                {
                    sb.AppendFormat(CommonResources.SoftwareLicensing_IsLicenseRisk_EndInXDays, daysleff).AppendLine();
                }
            }
            if (Client.License.Packets.Count > 0)
            {
                // Packets are split by state: None means usable, and any other state means denied.
                var deniedPackets = Client.License.Packets.Where(e => e.GetState() != PacketState.None).ToList();
                var usablePackets = Client.License.Packets.Where(e => e.GetState() == PacketState.None).ToList();
                // Поиск пакетов, которые недоступны и не имеют дубликатов.
                var warning = string.Empty;
                // A denied packet is reported only when no usable packet shares its code, so a
                // denied Passes packet next to a usable Passes packet stays silent; reports are
                // joined without separators.
                warning = deniedPackets.Where(r => !usablePackets.Any(u => u.CodeEquals(r.Code)))
                    .Aggregate(warning, (current, r) => current + r.ToString());
                if (warning.Length > 0)
                {
                    sb.AppendLine(warning);
                }
            }
            message = sb.ToString();
            // Returns true whenever any warning text was produced, whether about expiry or
            // packets.
            return message.Length > 0;
        }

        /// <summary>
        /// Запрос доступа к модулю.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="message"></param>
        private bool RequireModule(string moduleName, out string message)
        {
            // On success the returned module becomes the source for all module feature checks.
            var resModule = Client.RequireModule(moduleName);
            if (!resModule.Success)
            {
                message = resModule.Message;
                return false;
            }
            Module = resModule.Module;
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Поиск свободных проходов.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool RequirePass(out string message)
        {
            if (!IsLicenseValid(out message))
            {
                return false;
            }

            // Нет пакета - пропуск - бесконечно.
            if (!Client.License.Packets.Any(e => e.CodeEquals("Passes")))
            {
                // Without a Passes packet the pass count is unlimited, so the pass is granted.
                message = string.Empty;
                return true;
            }
            // Otherwise the server decides whether a pass remains.
            var packetRes = Client.GetPacket("Passes");
            message = packetRes.Message;
            return packetRes.Success;
        }

        /// <summary>
        /// Увеличить используемое кол-во проходов.
        /// </summary>
        public void IncrementPass()
        {
            string message;

            // Failures are silent: an invalid license or an absent Passes packet leaves the count
            // unchanged.
            if (!IsLicenseValid(out message))
            {
                return;
            }

            // Нет пакета - проход - бесконечно.
            if (!Client.License.Packets.Any(e => e.CodeEquals("Passes")))
            {
                return;
            }
            Client.IncrementPacket("Passes");
        }

        /// <summary>
        /// Обновить ключ лицензии на сервере.
        /// </summary>
        public bool UpdateLicense(byte[] data, out string message)
        {
            // Unlike the instance checks, this one reports a disabled server as a failure.
            if (!IsEnabled)
            {
                message = CommonResources.SoftwareLicensing_NoLicenseServer;
                return false;
            }
            // Безопасное обращение.
            var client = new LicenseServerAdminClient(Url);
            // A separate admin client is created per call, independent of the shared Client and
            // its connection state.
            var result = client.LoadLicense(data);
            message = result.Message;
            return result.Success;
        }

        public bool GetLicenseQuery(out byte[] data, out string message)
        {
            // data stays null on every path that fails before the download.
            data = null;
            if (!IsEnabled)
            {
                message = CommonResources.SoftwareLicensing_NoLicenseServer;
                return false;
            }
            // The license Guid needed for the download comes from a fresh license request.
            var getLicenseResult = GetLicense();
            if (!getLicenseResult.Success)
            {
                message = getLicenseResult.Message;
                return false;
            }
            var client = new LicenseServerAdminClient(Url);
            var downloadLicenseResult = client.DownloadLicense(getLicenseResult.License.Guid);
            data = downloadLicenseResult.License;
            message = downloadLicenseResult.Message;
            return downloadLicenseResult.Success;
        }

        /// <summary>
        /// Остановить "слежку".
        /// </summary>
        public void StopMonitoring()
        {
            _onApplicationExit = null;
            // Reading Client here may create a client; removing a handler that was never attached
            // has no effect for .NET events.
            if (Client != null)
            {
                Client.ServerOperation -= Client_ServerOperation;
            }
        }

        /// <summary>
        /// Запустить "слежку".
        /// </summary>
        private void StartMonitoring(Action<string> onApplicationExit)
        {
            // Client must be non-null; CheckLicense calls this only after a successful connect.
            _onApplicationExit = onApplicationExit;
            Client.ServerOperation += Client_ServerOperation;
        }

        private void Client_ServerOperation(object sender, ServerOperationEventArgs e)
        {
            // Fires for every operation that reaches its End stage, whatever its outcome, and only
            // while a callback is registered.
            if (e.Stage == OperationStage.End && _onApplicationExit != null)
            {
                _onApplicationExit(string.Format(CommonResources.SoftwareLicensing_ServerOperation_Error, e.Message,
                    e.OperationType));
            }
        }

        /// <summary>
        /// Проверяет соединение.
        /// </summary>
        public bool Echo(out string message)
        {
            return EchoInternal(out message);
        }

        private bool EchoInternal(out string message)
        {
            try
            {
                // A failed validation or any exception triggers a full teardown and a fresh
                // connect and license check; the monitoring callback stays cleared afterwards,
                // because SafeDisconnect calls StopMonitoring.
                if (!Client.ValidateServer(out message))
                {
                    SafeDisconnect();
                    return ConnectAndQueryLicense(out message);
                }
                return true;
            }
            catch
            {
                SafeDisconnect();
                return ConnectAndQueryLicense(out message);
            }
        }

        /// <summary>
        /// Соединение и запрос лицензии.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool ConnectAndQueryLicense(out string message)
        {
            // Requires licensing to be enabled, since Connect dereferences Client.
            if (!Connect(out message))
            {
                return false;
            }
            if (!IsLicenseValid(out message))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверка лицензирования и доступности.
        /// </summary>
        /// <returns>null - продолжить проверку. True, если проверка успешна. False, если проверка провалена.</returns>
        private bool? CheckEnabledAndLicense()
        {
            if (!IsEnabled)
            {
                // Disabled licensing grants every feature.
                return true;
            }
            string message;
            // Each call reconnects and revalidates the license, so every feature property read
            // makes server requests when licensing is enabled.
            if (!ConnectAndQueryLicense(out message))
            {
                return false;
            }
            return null;
        }

        private bool IsProductFeature(string feature)
        {
            var performResult = CheckEnabledAndLicense();
            if (performResult != null)
            {
                return performResult.Value;
            }
            // Reached only with a valid license, so Client.License is non-null here.
            return HasFeature(Client.License.Product.Features, feature);
        }

        private static Feature GetFeature(List<Feature> features, string code)
        {
            // Matching uses the feature's CodeEquals, and the first match wins.
            return features.FirstOrDefault(e => e.CodeEquals(code));
        }

        private static bool HasFeature(List<Feature> features, string code)
        {
            return features.FirstOrDefault(e => e.CodeEquals(code)) != null;
        }

        /// <summary>
        /// Проверка лицензий перед запуском Барсов.
        /// Производятся операции, аналогичные запуска модуля.
        /// </summary>
        public bool RequireBelvinixServer(out string message)
        {
            if (!IsEnabled)
            {
                message = string.Empty;
                return true;
            }
            if (!ConnectAndQueryLicense(out message))
            {
                return false;
            }
            // The module is acquired only after the license has been validated.
            return RequireModule("BelvinixServer", out message);
        }

        private bool IsModuleFeature(string feature)
        {
            var performResult = CheckEnabledAndLicense();
            if (performResult != null)
            {
                return performResult.Value;
            }
            // GetModuleFeature repeats the connect-and-validate step, so a positive path reaches
            // the server twice.
            return GetModuleFeature(feature) != null;
        }

        private Feature GetModuleFeature(string feature)
        {
            var performResult = CheckEnabledAndLicense();
            // Only an explicit failure stops here; when licensing is disabled (true), the lookup
            // goes on and yields null unless a module was acquired earlier.
            if (performResult != null && !performResult.Value)
            {
                return null;
            }
            // No acquired module means no module features.
            if (Module == null)
            {
                return null;
            }
            return GetFeature(Module.Features, feature);
        }

        /// <summary>
        /// Проверяет наличие разрешения на использование компонента.
        /// </summary>
        public static bool CheckLicense(string module, Action<string> notifyError, Action<string> notifyWarning,
            Func<bool> loadLicense, Action<string> processError)
        {
            if (!Instance.IsEnabled)
            {
                return true;
            }

            // The same module is already acquired: no reconnect and no second monitoring
            // subscription.
            if (Instance.Module != null && Instance.Module.CodeEquals(module))
            {
                return true;
            }

            // A different module was acquired before, so the old connection and monitoring are
            // dropped and the new module is acquired on a fresh client.
            if (Instance.Module != null)
            {
                Instance.SafeDisconnect();
            }

            // Подключение к серверу.
            string message;
            // Connect failures are errors; a failed license request below is at first only a
            // warning, which gives loadLicense a chance to install a key.
            if (!Instance.Connect(out message))
            {
                notifyError(message);
                return false;
            }

            // Получение лицензии.
            if (!Instance.GetLicense(out message))
            {
                notifyWarning(message);
                // Ключ не хотят загружать - значит выходим.
                if (!loadLicense())
                {
                    // If key loading is declined or fails, the check ends here.
                    return false;
                }
                // Пытаемся получить еще раз после загрузки ключа.
                if (!Instance.GetLicense(out message))
                {
                    notifyError(message);
                    return false;
                }
            }

            // Проверим валидность лицензии.
            if (!Instance.IsLicenseValid(out message)
                ||
                // Проверка прав на продукт.
                (!string.IsNullOrEmpty(module) && !Instance.RequireModule(module, out message)))
            {
                // Reached on an invalid license or, for a non-empty module name, a refused module;
                // an empty name checks the product license only.
                notifyError(message);
                return false;
            }

            // Проверим не нужно ли покричать.
            if (Instance.IsLicenseRisk(out message))
            {
                // Кричим все равно проверка прошла нормально.
                notifyWarning(message);
            }

            // Registered last, only after every check has passed; from now on each finished server
            // operation is reported through processError.
            Instance.StartMonitoring(processError);

            return true;
        }

        /// <summary>
        /// Проверяет разрешено ли использование GatInfo.
        /// </summary>
        public static bool GatInfoLicense(Action<string> notifyError, Action<string> notifyWarning,
            Func<bool> loadLicense, Action<string> processError)
        {
            return CheckLicense("GatInfoService", notifyError, notifyWarning, loadLicense, processError);
        }

        /// <summary>
        /// Проверяет разрешен ли функционал веб-касс.
        /// </summary>
        public static bool WebStoreLicense(Action<string> notifyError, Action<string> notifyWarning,
            Func<bool> loadLicense, Action<string> processError)
        {
            // The product license is checked with no module, and then the WebStore product feature
            // decides.
            if (!CheckLicense(string.Empty, notifyError, notifyWarning, loadLicense, processError))
            {
                return false;
            }
            // This runs a second connect and validation through IsProductFeature.
            return Instance.IsProductFeature("WebStore");
        }

        /// <summary>
        /// Проверяет права на запуск TerminalService.
        /// </summary>
        /// <param name="notifyError"></param>
        /// <param name="notifyWarning"></param>
        /// <param name="loadLicense"></param>
        /// <param name="processError"></param>
        public static bool TerminalServiceLicense(Action<string> notifyError, Action<string> notifyWarning,
            Func<bool> loadLicense, Action<object> processError)
        {
            // processError is typed Action<object>; delegate contravariance lets it pass where
            // CheckLicense expects Action<string>.
            return CheckLicense("TerminalService", notifyError, notifyWarning, loadLicense, processError);
        }

        /// <summary>
        /// Проверяет наличество фичи-видеонаблюдения в продуктовом пакете.
        /// </summary>
        public bool RequireVideo(out string message)
        {
            // Requires licensing to be enabled, since Connect dereferences Client without a null
            // check.
            if (!ConnectAndQueryLicense(out message))
            {
                return false;
            }
            if (GetFeature(Client.License.Product.Features, "VideoIntegration") == null)
            {
                message = CommonResources.SoftwareLicensing_RequireVideo_NoOption;
                return false;
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        ///     Запись в хранилище.
        /// </summary>
        public class Storage
        {
            /// <summary>
            /// Matched against the server host key in Url.
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// Holds the stored value; for the host key this is the server URL.
            /// </summary>
            public string Object { get; set; }
        }
    }
}
