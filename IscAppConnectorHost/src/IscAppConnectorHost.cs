/*
 * Hosts an app loaded from a DLL and bridges it to a connector host over an IConnection, which is
 * UDP by default. Load creates the app and starts a timer that sends Hello status every 10 s. When
 * the host answers HelloAgain with Running state, the Hello timer is disposed, the app is
 * initialised and run, and a ping timer starts. The app calls the connector methods, most of which
 * send a request and block for the response. Incoming OnValueReceived requests are decoded
 * according to the CO's data point type and passed to the app. Exit calls the app's Exit, sends
 * GoodBye, then sets the state under AppStateLocker and pulses waiters.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using IIscAppLoaderInterfaces;
using IscAppConnectorHost.InformationProvider;

namespace IscAppConnectorHost
{
    internal class IscAppConnectorHost : IIscAppConnector, IDisposable
    {
        /// <summary>
        /// CO numbers are valid from 1 to 64 inclusive, checked by ThrowIfUnsupportedCo.
        /// </summary>
        private const uint MinSupportedCo = 1;
        private const uint MaxSupportedCo = 64;
        /// <summary>
        /// Parameter indexes for the IP, number and text getters are valid from 1 to 10 inclusive.
        /// </summary>
        private const uint MinSupportedParameterIndex = 1;
        private const uint MaxSupportedParameterIndex = 10;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The ping timer fires after this period with no message sent through
        /// SendMessageToConnectorHost, and then again every 30 s.
        /// </summary>
        private static readonly TimeSpan PingDelay = TimeSpan.FromSeconds(30);
        private readonly IConnection _connection;
        private readonly Timer _helloTimer;
        private readonly MsgIdManager _msgIdManager;
        /// <summary>
        /// Stays null until Load runs. OnStatusReceived, Exit and OnValueReceived call into it, so
        /// Load must come before any status or request from the host is handled.
        /// </summary>
        private IIscApp _app;
        /// <summary>
        /// Written only in Exit. The Hello timer callback and the AppState getter read it without
        /// taking AppStateLocker.
        /// </summary>
        private AppState _appState = AppState.None;
        private Timer _pingTimer;

        /// <summary>
        /// Inclusive bounds: 1 and 64 pass, 0 and 65 throw with the given parameter name.
        /// </summary>
        private static void ThrowIfUnsupportedCo(uint co, string parameterName)
        {
            if (co < MinSupportedCo || co > MaxSupportedCo)
                throw new ArgumentOutOfRangeException(parameterName,
                    string.Format("The given CO number {0} is outside of the supported range {1}-{2}", co, MinSupportedCo,
                        MaxSupportedCo));
        }

        public IscAppConnectorHost(IPAddress connectorAppAddress, int connectorAppPort)
            : this(new UdpConnection(connectorAppAddress, connectorAppPort))
        {
        }

        /// <summary>
        /// Caches each CO's data point type after the first lookup, filled lazily on write and on
        /// receive. If two threads miss at once, both ask the host and the last write wins.
        /// </summary>
        protected readonly ConcurrentDictionary<uint, DataPointType> _coDptMap = new ConcurrentDictionary<uint, DataPointType>();

        private readonly SdCardInformationProvider _sdCardInformationProvider = new SdCardInformationProvider();
        private readonly SerialInterfaceInfoProvider _serialInterfaceInfoProvider = new SerialInterfaceInfoProvider();

        /// <summary>
        /// Exit sets the state to Exit under this lock and calls PulseAll, so code blocked in
        /// Monitor.Wait on it wakes and can see the new state.
        /// </summary>
        internal readonly object AppStateLocker = new object();

        public AppState AppState
        {
            get { return _appState; }
        }

        private void SendMessageToConnectorHost(object message)
        {
            Messages.Response response;
            SendMessageToConnectorHost(message, out response);
        }

        /// <summary>
        /// Requests go through SendAndReceive and return the host's response; anything else is sent
        /// one way and the response is null. Afterwards the ping timer, once created, is pushed
        /// back a full PingDelay, so pings go out only while this path is idle. Most public methods
        /// call _connection directly and so do not push the ping back.
        /// </summary>
        private void SendMessageToConnectorHost(object message, out Messages.Response response)
        {
            if (message is Messages.Request)
            {
                response = _connection.SendAndReceive((Messages.Request) message);
            }
            else
            {
                response = null;
                _connection.Send(message);
            }
            if (_pingTimer != null)
            {
                _pingTimer.Change(PingDelay, PingDelay);
            }
        }

        /// <summary>
        /// Handlers are attached before anything else. The Hello timer is created with no due time,
        /// so it stays idle until Load starts it.
        /// </summary>
        public IscAppConnectorHost(IConnection connection)
        {
            _msgIdManager = new MsgIdManager();
            _connection = connection;
            _connection.OnRequestReceived += OnRequestReceived;
            _connection.OnStatusReceived += OnStatusReceived;
            _helloTimer =
                new Timer(state =>
                {
                    // Hello carries the port this side listens on and the current state, read
                    // without the lock.
                    var message = new Messages.StatusMessage
                    {
                        MessageType = "Hello",
                        Port = _connection.ReceivePort,
                        State = _appState
                    };
                    _connection.Send(message);
                });
        }

        /// <summary>
        /// Builds the request with GetRequestForWriteValue and names it after this method. Result
        /// is cast to bool, so a non-bool result throws InvalidCastException. A false result whose
        /// error text parses as NativeHostWriteValueResponse throws ArgumentOutOfRangeException. An
        /// error that does not parse, including a null one, is only logged. A false result with an
        /// empty error returns silently.
        /// </summary>
        public void WriteValue(uint coId, object value)
        {
            var request = GetRequestForWriteValue(coId, value);
            // GetCurrentMethod().Name yields "WriteValue"; in every method here that uses this
            // pattern, renaming the method changes the method name sent to the host.
            request.Method = MethodInfo.GetCurrentMethod().Name;
            var response = _connection.SendAndReceive(request);
            if (!(bool) response.Result && response.Error != string.Empty)
            {
                NativeHostWriteValueResponse responseError;
                if (Enum.TryParse(response.Error, out responseError))
                {
                    Log.ErrorFormat("WriteValue rejected (Reason: {0}), CoId: {1}, Value: {2} ",
                        responseError.ToString("G"), coId, value);
                    throw new ArgumentOutOfRangeException("value", value, responseError.ToString("G"));
                }
                Log.ErrorFormat("Received unknown ErrorCode {0}", response.Error);
            }
        }

        public void SendValueReadRequest(uint coId)
        {
            // Goes through SendMessageToConnectorHost, which waits for the response and then
            // discards it; only the request itself matters here.
            ThrowIfUnsupportedCo(coId, "coId");
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        // coId is a uint, so this tag is always "DWord".
                        Type = Helper.SystemType2TypeName(coId.GetType()),
                        Value = coId
                    }
                }
            };

            SendMessageToConnectorHost(request);
        }

        /// <summary>
        /// Validates the CO and value, then finds the CO's data point type from the cache or by
        /// asking the host. It maps that type to a .NET type, converts string input, and then
        /// either takes the raw value of an IIscKnxValue or converts to the target type. Method is
        /// left unset for the caller to fill in.
        /// </summary>
        protected Messages.Request GetRequestForWriteValue(uint coId, object value)
        {
            ThrowIfUnsupportedCo(coId, "coId");

            if (value == null) throw new ArgumentNullException("value");

            DataPointType coDpt;
            // On a miss, GetCoDpt makes a blocking round trip and throws for a CO the host reports
            // as unavailable, in which case nothing is cached.
            if (!_coDptMap.TryGetValue(coId, out coDpt))
            {
                coDpt = GetCoDpt(coId);
                _coDptMap[coId] = coDpt;
            }

            var systemType = GetTypeForDpt(coDpt);

            // convert string values
            var strVal = value as string;

            // Strings are parsed with XmlConvert, that is, culture-independent schema formats.
            // "1.5" works but "1,5" does not, and for booleans "true", "false", "1" and "0" are
            // accepted. ToLower also lets "True" through. For targets not listed, such as byte or
            // DateTime, the string falls through to ChangeType below.
            if (systemType != typeof(string) && strVal != null)
            {
                if (systemType == typeof(bool))
                {
                    value = XmlConvert.ToBoolean(strVal.ToLower());
                }
                else if (systemType == typeof(int) || systemType == typeof(short))
                {
                    value = XmlConvert.ToInt32(strVal);
                }
                else if (systemType == typeof(uint) || systemType == typeof(ushort))
                {
                    value = XmlConvert.ToUInt32(strVal);
                }
                else if (systemType == typeof(float) || systemType == typeof(double))
                {
                    // Float text is parsed as Single even for a double target; ChangeType then
                    // widens it.
                    value = XmlConvert.ToSingle(strVal);
                }

            }

            string stype;
            // Data point structs supply their own raw value, and the type tag comes from the
            // struct's name. For example, a DptControl is tagged "Byte" and sent as its
            // GetKnxValue result.
            var valueToIscKnxValue = value as IIscKnxValue;
            if (valueToIscKnxValue != null)
            {
                stype = Helper.SystemType2TypeName(value.GetType());
                value = valueToIscKnxValue.GetKnxValue();
            }
            else
            {
                // Invariant-culture conversion. An incompatible value throws here, for example 300
                // for a byte target overflows.
                value = Convert.ChangeType(value, systemType, CultureInfo.InvariantCulture);
                // Data point main type 6 is signed, but it is sent as a raw byte: for example, -1
                // is reinterpreted as 255. ParseOnValueReceivedRequest reverses this.
                if (coDpt.Main == 6)
                    value = (byte) (sbyte) value;
                // The tag follows the converted value's type, for example ushort becomes "Word",
                // short becomes "Long" and float becomes "Float".
                stype = Helper.SystemType2TypeName(value.GetType());
            }
            return new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(coId.GetType()),
                        Value = coId
                    },
                    new Parameter
                    {
                        Type = stype,
                        Value = value
                    }
                }
            };
        }

        /// <summary>
        /// The host packs the data point type into one integer, with the main number in the high 16
        /// bits and the sub number in the low 16, and 0 means the CO is not available. For example,
        /// 0x00090001 gives main 9 and sub 1.
        /// </summary>
        public DataPointType GetCoDpt(uint coId)
        {
            ThrowIfUnsupportedCo(coId, "coId");
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(coId.GetType()),
                        Value = coId
                    }
                }
            };

            var response = _connection.SendAndReceive(request);
            // Convert.ToInt32 accepts a numeric or numeric-string result; a null result gives 0
            // and is therefore reported as "CO not available".
            var res = Convert.ToInt32(response.Result);
            if (res == 0)
                throw new ArgumentException("CO not available", "coId");

            var main = (ushort) (res >> 16);
            var sub = (ushort) (res & 0xffff);

            return new DataPointType(main, sub);
        }

        public bool IsCoActive(uint coId)
        {
            ThrowIfUnsupportedCo(coId, "coId");
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(coId.GetType()),
                        Value = coId
                    }
                }
            };

            var response = _connection.SendAndReceive(request);
            // Convert.ToBoolean accepts a bool, a number (non-zero is true) or the strings "True"
            // and "False"; null yields false.
            return Convert.ToBoolean(response.Result);
        }

        public IPAddress GetIpParameter(uint num)
        {
            if (num < MinSupportedParameterIndex || num > MaxSupportedParameterIndex)
                throw new ArgumentOutOfRangeException("num",
                    string.Format("The IP parameter index {0} is outside of the supported range {1}-{2}", num,
                        MinSupportedParameterIndex, MaxSupportedParameterIndex));
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(num.GetType()),
                        Value = num
                    }
                }
            };
            var response = _connection.SendAndReceive(request);

            IPAddress value;
            // A result that is not a string becomes null through "as", and TryParse then fails. In
            // that case the failure is logged and the method returns null instead of throwing.
            if (!IPAddress.TryParse(response.Result as string, out value))
            {
                Log.Error($"Unable to parse {response.Result} to valid IPAddress.");
            }

            return value;
        }

        public int GetNumberParameter(uint num)
        {
            if (num < MinSupportedParameterIndex || num > MaxSupportedParameterIndex)
                throw new ArgumentOutOfRangeException("num",
                    string.Format("The number parameter index {0} is outside of the supported range {1}-{2}", num,
                        MinSupportedParameterIndex, MaxSupportedParameterIndex));
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(num.GetType()),
                        Value = num
                    }
                }
            };
            var response = _connection.SendAndReceive(request);
            // Throws if the result cannot be converted to an int; a null result gives 0.
            return Convert.ToInt32(response.Result);
        }

        public string GetTextParameter(uint num)
        {
            if (num < MinSupportedParameterIndex || num > MaxSupportedParameterIndex)
                throw new ArgumentOutOfRangeException("num",
                    string.Format("The text parameter index {0} is outside of the supported range {1}-{2}", num,
                        MinSupportedParameterIndex, MaxSupportedParameterIndex));
            var request = new Messages.Request
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(num.GetType()),
                        Value = num
                    }
                }
            };
            var response = _connection.SendAndReceive(request);
            // Returns null when the result is not a string.
            return response.Result as string;
        }

        /// <summary>
        /// count is not range-checked. It is tagged "Long" because it is an int, and the host's
        /// response is ignored.
        /// </summary>
        public void SetRunLedCode(int count)
        {
            var request = new Messages.Request()
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(count.GetType()),
                        Value = count
                    }
                }
            };
            _connection.SendAndReceive(request);
        }

        /// <summary>
        /// Sends a request with no parameters and ignores the response.
        /// </summary>
        public void TriggerTrafficLed()
        {
            var request = new Messages.Request()
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name
            };
            _connection.SendAndReceive(request);
        }

        /// <summary>
        /// Only IPv4 addresses are accepted, and they are sent as dotted text tagged "String". A
        /// result that does not convert to bool is logged and rethrown, and a false result raises
        /// InvalidOperationException.
        /// </summary>
        public void SetDnsServer(IPAddress ipAddress)
        {
            if (ipAddress == null)
                throw new ArgumentNullException("ipAddress");
            if (ipAddress.AddressFamily != AddressFamily.InterNetwork)
                throw new ArgumentException("The DNS server address can only be IPv4 (32-bit).", "ipAddress");

            var request = new Messages.Request()
            {
                Id = _msgIdManager.NextId(),
                Method = MethodInfo.GetCurrentMethod().Name,
                ParameterList = new[]
                {
                    new Parameter
                    {
                        Type = Helper.SystemType2TypeName(typeof(string)),
                        Value = ipAddress.ToString()
                    }
                }
            };
            var response = _connection.SendAndReceive(request);
            bool result;
            try
            {
                result = Convert.ToBoolean(response.Result);
            }
            catch (Exception)
            {
                Log.Error(string.Format("Unable to parse {0} to valid Bool.", response.Result));
                throw;
            }
            if (!result)
                throw new InvalidOperationException(
                    "Setting the DNS server failed for a reason that is unknown in this context. " +
                    "If the problem persists, contact the pelrivik GmbH for support.");
        }

        /// <summary>
        /// Delegates to the provider, so each read runs detection again, which on the device starts
        /// a mount process.
        /// </summary>
        public bool IsSdCardPresent
        {
            get { return _sdCardInformationProvider.IsSdCardPresent; }
        }

        public string SdCardPath
        {
            get { return _sdCardInformationProvider.GetSdCardPath(); }
        }

        /// <summary>
        /// On Unix-like systems, writes 0 and then 1 to the sysfs bConfigurationValue of usb1,
        /// which deconfigures and then reconfigures that USB device. The caller is blocked for
        /// about a second. Failures of the file writes, such as missing permissions, propagate. On
        /// other systems nothing is reset, and the development serial-port setting decides the
        /// result.
        /// </summary>
        public bool ResetUsbConfiguration()
        {
            if (IsRunningOnVellaTor)
            {
                const string OtgResetFile = "/sys/bus/usb/devices/usb1/bConfigurationValue";

                if (!File.Exists(OtgResetFile))
                {
                    Log.Error("Reset USB configuration is called on the programmable device without any USB hardware!");
                    return false;
                }

                File.WriteAllText(OtgResetFile, "0");
                // Keeps the configuration at 0 for one second before restoring it.
                Thread.Sleep(1000);
                File.WriteAllText(OtgResetFile, "1");
                return true;
            }
            Log.Info("USB reset configuration suppressed in debug mode! The return value indicates the setting in the debug configuration.");
            return IsSerialPortPresent;
        }

        /// <summary>
        /// Creates a new provider on each read. GetConfigRootPath decides by looking for "Windows"
        /// in the OS version string, not by Helper.IsRunningOnLinux, and creates the directory if
        /// it is missing.
        /// </summary>
        public string ConfigRootPath
        {
            get
            {
                var userPartitionInfoProvider = new UserPartitionInfoProvider(_msgIdManager, _connection);
                return userPartitionInfoProvider.GetConfigRootPath();
            }
        }

        public bool IsSerialPortPresent
        {
            get { return _serialInterfaceInfoProvider.IsSerialPortPresent; }
        }

        public string SerialPortName
        {
            // On the device this is an empty string when no ttyUSB0 to ttyUSB50 file exists.
            get { return _serialInterfaceInfoProvider.GetSerialPortName(); }
        }

        /// <summary>
        /// Same test as Helper.IsRunningOnLinux, so it is also true on macOS.
        /// </summary>
        public bool IsRunningOnVellaTor { get { return Helper.IsRunningOnLinux(); } }

        /// <summary>
        /// Any HelloAgain stops the Hello messages. The app is started only when the reported state
        /// is Running. If Init fails, the error is logged and Run is skipped. If Run throws, the
        /// ping timer is never created. Because the timer is created only after Run returns,
        /// pinging begins only once Run has finished.
        /// </summary>
        private void OnStatusReceived(Messages.StatusMessage status)
        {
            if (status.MessageType == "HelloAgain")
            {
                _helloTimer.Dispose();
                if (status.State == AppState.Running)
                {
                    try
                    {
                        _app.Init(this);
                    }
                    catch (Exception e)
                    {
                        HandleAppException(e, string.Format("Init in OnStatusReceived({0})", status));
                        return;
                    }
                    try
                    {
                        _app.Run();
                        // Created inactive and then started by Change, so the first ping follows
                        // PingDelay after Run returns.
                        _pingTimer = new Timer(e =>
                        {
                            var message = new Messages.StatusMessage
                            {
                                MessageType = "Ping",
                                Port = _connection.ReceivePort
                            };
                            _connection.Send(message);
                        });
                        _pingTimer.Change(PingDelay, PingDelay);
                    }
                    catch (Exception e)
                    {
                        HandleAppException(e, string.Format("Run in OnStatusReceived({0})", status));
                    }
                }
            }
            else if (status.MessageType == "GoodBye")
            {
                // On GoodBye from the host, the app's exit sequence runs and sends its GoodBye
                // before receiving stops.
                Exit();
                _connection.Stop();
            }
        }

        /// <summary>
        /// Logs the context, exception type, message and the full ToString, including the stack
        /// trace; the exception is not rethrown.
        /// </summary>
        private static void HandleAppException(Exception exception, string context)
        {
            Log.ErrorFormat("AppException in {0}, Type: {1}, Message: {2}, ToString: {3}",
                context, exception.GetType().Name, exception.Message, exception);
        }


        public void Load(string filename)
        {
            Log.Debug(string.Format("Load DLL {0}", filename));
            var dll = Assembly.LoadFrom(filename);
            var filenameWithoutAnyExtension = Path.GetFileNameWithoutExtension(filename);
            var typeName = filenameWithoutAnyExtension + ".IscApp";
            Log.Debug(string.Format("Load Assembly {0}", typeName));
            var appType = dll.GetType(typeName);
            if (appType == null) throw new FileLoadException(string.Format("Could not find Type ({0}) in dll.", typeName), typeName);
            _app = (IIscApp) Activator.CreateInstance(appType);
            // Due time 0 sends the first Hello at once, then one every 10 s until HelloAgain
            // disposes the timer.
            _helloTimer.Change(0, 10000);
            Log.Debug(string.Format("DLL load successfully"));
        }

        /// <summary>
        /// Dispatches on Method. "GetValue" and any method not listed here are ignored without a
        /// response.
        /// </summary>
        private void OnRequestReceived(Messages.Request request)
        {
            if (request.Method == "GetValue")
                return; // not implemented
            if (request.Method == "OnValueReceived")
            {
                try
                {
                    // Parsing errors, such as an unknown type, an overflow or an unavailable CO,
                    // are logged here and no response is sent. App exceptions are already caught
                    // in OnValueReceived, so the host still gets its acknowledgement in that case.
                    var valueReceived = ParseOnValueReceivedRequest(request);
                    OnValueReceived(valueReceived.Item1, valueReceived.Item2);

                    var response = new Messages.Response
                    {
                        Id = request.Id
                    };
                    // Acknowledges with the request's Id. A Response is not a Request, so it is
                    // sent one way, and it pushes the ping timer back.
                    SendMessageToConnectorHost(response);
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("exception in OnValueReceived handler: {0}", ex);
                }
            }
            else if (request.Method == "Exit")
            {
                // Unlike GoodBye, an Exit request does not stop the connection.
                Exit();
            }
        }

        /// <summary>
        /// Parameter 0 holds the CO id and parameter 1 holds the value with its type tag. Decoding
        /// depends on both the tag and the CO's data point main number. A list with fewer than two
        /// parameters throws IndexOutOfRangeException.
        /// </summary>
        protected Tuple<uint, object> ParseOnValueReceivedRequest(Messages.Request request)
        {
            if (request.Method != "OnValueReceived")
                throw new ArgumentException("Object \"request\" must be an OnValueReceived-Request");

            var coId = Convert.ToUInt32(request.ParameterList[0].Value);

            DataPointType coDpt;
            if (!_coDptMap.TryGetValue(coId, out coDpt))
            {
                coDpt = GetCoDpt(coId);
                _coDptMap[coId] = coDpt;
            }

            object value;
            if (request.ParameterList[1].Type == "Boolean")
                value = (bool) request.ParameterList[1].Value;
            else if (request.ParameterList[1].Type == "String")
                value = request.ParameterList[1].Value;
            else if (request.ParameterList[1].Type == "Byte")
            {
                try
                {
                    // Convert.ToByte overflows for values such as 256 or -1, which is logged and
                    // rethrown. For main type 6 the byte is reinterpreted as signed, so 255
                    // becomes -1, mirroring the write path.
                    var b = Convert.ToByte(request.ParameterList[1].Value);
                    switch (coDpt.Main)
                    {
                        case 2:
                            value = KnxValueDecoder.ParseControl(b);
                            break;
                        case 3:
                            value = KnxValueDecoder.ParseControlDimmingBlinds(b);
                            break;
                        case 18:
                            value = KnxValueDecoder.ParseSceneControl(b);
                            break;
                        case 26:
                            value = KnxValueDecoder.ParseSceneInfo(b);
                            break;
                        case 6:
                            value = (sbyte) b;
                            break;
                        default:
                            value = b;
                            break;
                    }
                }
                catch (OverflowException ex)
                {
                    var msg =
                        $"unable to convert {request.ParameterList[1].Value} to Byte, value out of Range ({byte.MinValue} -> {byte.MaxValue} )";
                    Log.Error(msg);
                    throw;
                }
            }
            else if (request.ParameterList[1].Type == "Float")
            {
                if (request.ParameterList[1].Value is string &&
                    ((string) request.ParameterList[1].Value) == "NaN")
                {
                    // The text "NaN" becomes double.NaN. Other values become double, not float,
                    // even though writes for types 9 and 14 convert to float.
                    value = Double.NaN;
                }
                else
                {
                    try
                    {
                        value = Convert.ToDouble(request.ParameterList[1].Value);
                    }
                    catch (OverflowException ex)
                    {
                        var msg =
                            $"unable to convert {request.ParameterList[1].Value} to Single, value out of Range ({float.MinValue} -> {float.MaxValue} )";
                        Log.Error(msg);
                        throw;
                    }
                }
            }
            else if (request.ParameterList[1].Type == "Word")
            {
                try
                {
                    value = Convert.ToUInt16(request.ParameterList[1].Value);
                }
                catch (OverflowException ex)
                {
                    var msg =
                        $"unable to convert {request.ParameterList[1].Value} to UInt16, value out of Range ({ushort.MinValue} -> {ushort.MaxValue} )";
                    Log.Error(msg);
                    throw;
                }
            }
            else if (request.ParameterList[1].Type == "DWord")
            {
                try
                {
                    value = Convert.ToUInt32(request.ParameterList[1].Value);
                    // For main type 232 the 32-bit value is decoded into an RGB colour struct.
                    if (coDpt.Main == 232)
                    {
                        value = KnxValueDecoder.ParseRgb((uint) value);
                    }
                }
                catch (OverflowException ex)
                {
                    var msg =
                        $"unable to convert {request.ParameterList[1].Value} to UInt32, value out of Range ({UInt32.MinValue} -> {UInt32.MaxValue} )";
                    Log.Error(msg);
                    throw;
                }
            }
            else if (request.ParameterList[1].Type == "Long")
            {
                try
                {
                    value = Convert.ToInt32(request.ParameterList[1].Value);
                    if (coDpt.Main == 8)
                    {
                        // For main type 8 the int is narrowed to its low 16 bits as a short: 65535
                        // becomes -1 and 70000 becomes 4464.
                        value = (short) (int) value;
                    }
                }
                catch (OverflowException ex)
                {
                    var msg =
                        $"unable to convert {request.ParameterList[1].Value} to Int32, value out of Range ({Int32.MinValue} -> {Int32.MaxValue} )";
                    Log.Error(msg);
                    throw;
                }
            }
            else if (request.ParameterList[1].Type == "DateTime")
            {
                // Json.NET has already made a DateTime of ISO text such as the host's own
                // "yyyy-MM-ddTHH:mm:ss"; other text is parsed with the current culture's format.
                value = Convert.ToDateTime(request.ParameterList[1].Value);
            }
            else if (request.ParameterList[1].Type == "TimeOfDay")
            {
                // The value must be a string, or this cast throws InvalidCastException.
                value = ParseTimeOfDay((string) request.ParameterList[1].Value);
            }
            else
            {
                // Unknown tags raise a plain Exception, which OnRequestReceived logs.
                var msg = $"unable to convert {request.ParameterList[1].Type}, no convertion implemented";
                Log.Error(msg);
                throw new Exception(msg);
            }

            return new Tuple<uint, object>(coId, value);
        }

        /// <summary>
        /// Expects exactly "HH:MM:SS D", 10 characters, with D a single weekday digit. For example,
        /// "08:30:00 1" gives 8, 30 and 0 with weekday 1, provided 1 is defined in the DayOfWeek
        /// enum. Non-digit characters throw FormatException. Hours, minutes and seconds are only
        /// limited to the byte range.
        /// </summary>
        private static DptTimeOfDay ParseTimeOfDay(string formatted)
        {
            if (formatted.Length != "XX:XX:XX N".Length || formatted[2] != ':' || formatted[5] != ':' || formatted[8] != ' ')
            {
                throw new ArgumentException("Does not look like a formatted TimeOfDay: " + formatted);
            }
            var weekDayAsInt = int.Parse(formatted.Substring(9, 1));
            if (!Enum.IsDefined(typeof(IIscAppLoaderInterfaces.DayOfWeek), weekDayAsInt))
            {
                throw new ArgumentException("That is not a KNX weekday: " + weekDayAsInt);
            }
            return new DptTimeOfDay(
                byte.Parse(formatted.Substring(0, 2)),
                byte.Parse(formatted.Substring(3, 2)),
                byte.Parse(formatted.Substring(6, 2)),
                (IIscAppLoaderInterfaces.DayOfWeek) weekDayAsInt);
        }

        /// <summary>
        /// App exceptions are logged so that GoodBye is still sent. The state changes to Exit only
        /// after GoodBye has gone out. Called again after an earlier Exit, it repeats the whole
        /// sequence, including the app's Exit.
        /// </summary>
        private void Exit()
        {
            try
            {
                _app.Exit();
            }
            catch (Exception e)
            {
                HandleAppException(e, "Exit");
            }

            var response = new Messages.StatusMessage
            {
                MessageType = "GoodBye",
                Port = _connection.ReceivePort,
                State = AppState.Exit
            };
            SendMessageToConnectorHost(response);
            try
            {
                Monitor.Enter(AppStateLocker);
                _appState = AppState.Exit;
                Monitor.PulseAll(AppStateLocker);
            }
            finally
            {
                Monitor.Exit(AppStateLocker);
            }
        }

        private void OnValueReceived(uint coId, object value)
        {
            try
            {
                _app.OnValueReceived(coId, value);
            }
            catch (Exception e)
            {
                HandleAppException(e, string.Format("OnValueReceived(#{0}, val={1})", coId, value));
            }
        }

        private static bool IsValueInfinity(float value)
        {
            return Single.IsPositiveInfinity(value) || Single.IsNegativeInfinity(value);
        }

        private static Type GetTypeForDpt(DataPointType coDpt)
        {
            // Chooses the .NET type that written values are converted to. Main type 4 and any
            // unlisted main type throw NotSupportedException after the data point type has already
            // been cached.
            switch (coDpt.Main)
            {
                case 1:
                    return typeof (bool);
                case 2:
                    return typeof (DptControl);
                case 3:
                    return typeof (DptControlDimmingBlinds);
                case 5: // 1 Byte unsigned value
                case 17: // Scene number
                case 20: // HVAC Mode (0 = Auto, 1 = Comfort, 2 = Standby, 3 = Economy/Night/Frost,Heat/Cool)
                case 21: // Binary value with status information
                case 23: // OnOffAction
                case 25: // HVAC Emergency Mode
                case 238: // Remote Control
                    return typeof (byte);
                case 18:
                    return typeof (DptSceneControl);
                case 26:
                    return typeof (DptSceneInfo);
                case 4:
                    throw new NotSupportedException();
                // Paired with the byte reinterpretation in both the write and the receive path.
                case 6:
                    return typeof (sbyte);
                case 7:
                case 22:
                case 217:
                case 234: // 2 Byte unsigned value
                case 237: // BinaryValueControl 
                    return typeof (ushort);
                case 8:
                    return typeof (short);
                case 9:
                case 14:
                    return typeof (float);
                case 10:
                    return typeof (DptTimeOfDay);
                case 11:
                    return typeof (DateTime);
                case 12:
                case 15: //  Access control(4-Byte)
                case 27:
                case 30: // Active error code 4-Byte Unsigned Value
                    return typeof (uint);
                case 232:
                    return typeof (DptColourRGB);
                case 13:
                    return typeof (int);
                case 16:
                    return typeof (string);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The ping timer may never have been created, hence the null check. Disposing does not
        /// call the app's Exit and does not send GoodBye.
        /// </summary>
        public void Dispose()
        {
            _pingTimer?.Dispose();
            _connection.Dispose();
            _helloTimer.Dispose();
        }
    }
}
