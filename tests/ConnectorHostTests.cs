/*
 * Tests the connector host end to end over UDP. It is started either through IscAppLoader.Main or
 * as an IscAppConnectorHost, against a ConnectorPeer that plays the connector app's side of the
 * protocol. The loaded test IscApp records each call it receives, which NextCall returns in order,
 * and collects decoded values in Values. The peer answers GetCoDpt from its Dpts table, which the
 * tests fill per CO with main << 16 | sub. For example, 3 << 16 | 7 is 196615, meaning DPT 3.007.
 * Both host classes share the Collection "Host", so xUnit runs them one after another instead of
 * in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IIscAppLoaderInterfaces;
using IscAppConnectorHost;
using IscAppConnectorHost.Messages;
using Newtonsoft.Json.Linq;
using Xunit;
using DayOfWeek = IIscAppLoaderInterfaces.DayOfWeek;
using Host = IscAppConnectorHost.IscAppConnectorHost;

namespace Tests
{
    /// <summary>
    /// The host as IscAppLoader.Main starts it, against a peer on the connector app's port.
    /// </summary>
    [Collection("Host")]
    public class IscAppLoaderTests
    {
        /// <summary>
        /// The assembly declaring the test IscApp type is the app that the loader and host are
        /// asked to load.
        /// </summary>
        private static readonly string TestApp = typeof(IscApp).Assembly.Location;

        [Fact]
        public async Task HostSaysHelloUntilAnsweredThenRunsThePingsAndEndsWithZeroOnExit()
        {
            // The peer takes the fixed port that Main's host sends to, which is one reason these
            // tests must not overlap.
            using (var peer = new ConnectorPeer(52162))
            {
                // The obsolete device id before the address is skipped.
                var main = Task.Run(() => IscAppLoader.Main(new[] { TestApp, "17", "127.0.0.1" }));
                var hello = peer.Next(MsgType.Status, "Hello");
                // A second Hello arriving within 12000 ms shows that the host repeats Hello while
                // unanswered. Both Hellos must announce the same port.
                Assert.Equal(peer.Next(MsgType.Status, "Hello", 12000)["Port"], hello["Port"]);
                // Only after this HelloAgain does the app receive Init and then Run, checked in
                // that order below.
                peer.Send(new StatusMessage { MessageType = "HelloAgain", State = AppState.Running });
                var app = IscApp.Last;
                Assert.Equal("Init", app.NextCall());
                Assert.Equal("Run", app.NextCall());
                // Pings are awaited for up to 32000 ms and must announce the same port as Hello.
                Assert.Equal(hello["Port"], peer.Next(MsgType.Status, "Ping", 32000)["Port"]);

                peer.Send(new Request { Id = "Peer_Exit", Method = "Exit" });
                // The GoodBye state is read as an int, so this only passes if the host writes
                // AppState as a number.
                Assert.Equal((int) AppState.Exit, (int) peer.Next(MsgType.Status, "GoodBye")["State"]);
                Assert.Equal("Exit", app.NextCall());
                // WhenAny with a 5000 ms delay bounds the wait: Assert.Same passes only if Main
                // finished first, so a hung host fails the test instead of blocking it.
                Assert.Same(main, await Task.WhenAny(main, Task.Delay(5000)));
                Assert.Equal(0, await main);
            }
        }

        [Fact]
        public async Task GoodByeFromTheConnectorEndsTheHostWithZero()
        {
            using (var peer = new ConnectorPeer(52162))
            {
                // With only the app path given, the host must still reach the peer on port 52162.
                var main = Task.Run(() => IscAppLoader.Main(new[] { TestApp }));
                peer.Handshake();
                var app = IscApp.Last;
                Assert.Equal("Init", app.NextCall());
                Assert.Equal("Run", app.NextCall());

                // A GoodBye from the connector side makes the app receive Exit, and the host sends
                // its own GoodBye.
                peer.Send(new StatusMessage { MessageType = "GoodBye", State = AppState.Exit });
                Assert.Equal("Exit", app.NextCall());
                peer.Next(MsgType.Status, "GoodBye");
                Assert.Same(main, await Task.WhenAny(main, Task.Delay(5000)));
                Assert.Equal(0, await main);
            }
        }

        [Fact]
        public void BadCommandLinesAddressesAndAppsEndWithOne()
        {
            // Each call must return 1 without a peer. The cases are: no arguments, four arguments,
            // an address that does not parse, a non-IP address after the device id, and a missing
            // app file.
            Assert.Equal(1, IscAppLoader.Main(new string[0]));
            Assert.Equal(1, IscAppLoader.Main(new[] { TestApp, "17", "127.0.0.1", "more" }));
            Assert.Equal(1, IscAppLoader.Main(new[] { TestApp, "127.0.0.x" }));
            Assert.Equal(1, IscAppLoader.Main(new[] { TestApp, "17", "no.address" }));
            Assert.Equal(1, IscAppLoader.Main(new[] { Path.Combine(Path.GetTempPath(), "Missing.dll"), "127.0.0.1" }));
            // IIscAppLoaderInterfaces.dll holds no type IIscAppLoaderInterfaces.IscApp.
            Assert.Equal(1, IscAppLoader.Main(new[] { typeof(IIscApp).Assembly.Location }));
        }
    }

    /// <summary>
    /// An IscAppConnectorHost over its real UdpConnection with the test app loaded, against a peer
    /// on a free port.
    /// </summary>
    [Collection("Host")]
    public class IscAppConnectorHostTests : IDisposable
    {
        /// <summary>
        /// Created without a port, the peer takes a free one, which the host is then pointed at
        /// through _peer.Port.
        /// </summary>
        private readonly ConnectorPeer _peer = new ConnectorPeer();
        private readonly Host _host;
        private readonly IscApp _app;

        public IscAppConnectorHostTests()
        {
            // The constructor runs in a fixed order: host, Load, handshake, then draining Init and
            // Run. Every test therefore starts with a running app and an empty call queue.
            _host = new Host(IPAddress.Loopback, _peer.Port);
            _host.Load(typeof(IscApp).Assembly.Location);
            _peer.Handshake();
            _app = IscApp.Last;
            Assert.Equal("Init", _app.NextCall());
            Assert.Equal("Run", _app.NextCall());
        }

        public void Dispose()
        {
            // The host is left as Main leaves it.
            _peer.Dispose();
        }

        /// <summary>
        /// WriteValue first learns the CO's DPT from the peer, then sends a WriteValue request. The
        /// request's first parameter must be the CO number, and the second, holding Type and Value,
        /// is returned for checking.
        /// </summary>
        private JToken WrittenValue(uint co, object value)
        {
            _app.Connector.WriteValue(co, value);
            var request = _peer.Next(MsgType.Request, "WriteValue");
            Assert.Equal(co, (uint) request["ParameterList"][0]["Value"]);
            return request["ParameterList"][1];
        }

        [Fact]
        public void WriteValueConvertsByTheCosDptAndSendsTheWireType()
        {
            // The columns are the CO's DPT, the value handed to WriteValue, the expected wire type
            // and the expected wire value. Some traced results: -1 on 6.x is sent as the byte 255;
            // DptSceneControl(true, 5) gives 128 + 5 = 133; DptSceneInfo(true, 10) gives 64 + 10 =
            // 74; DptControlDimmingBlinds(true, 3) gives 8 + 3 = 11.
            var cases = new[]
            {
                new object[] { 1 << 16, "True", "Boolean", true },
                new object[] { 2 << 16, new DptControl(true, true), "Byte", 3L },
                new object[] { 3 << 16 | 7, new DptControlDimmingBlinds(true, 3), "Byte", 11L },
                new object[] { 5 << 16, 200, "Byte", 200L },
                new object[] { 6 << 16, -1, "Byte", 255L },
                new object[] { 7 << 16, "40000", "Word", 40000L },
                new object[] { 8 << 16, -2, "Long", -2L },
                new object[] { 9 << 16 | 1, "21.5", "Float", 21.5 },
                new object[] { 10 << 16 | 1, new DptTimeOfDay(7, 5, 9, DayOfWeek.Tuesday), "TimeOfDay", "07:05:09 2" },
                new object[] { 11 << 16 | 1, new DateTime(2026, 12, 14, 10, 30, 0), "DateTime", new DateTime(2026, 12, 14, 10, 30, 0) },
                new object[] { 12 << 16 | 1, "4000000000", "DWord", 4000000000L },
                new object[] { 13 << 16 | 1, -5, "Long", -5L },
                new object[] { 16 << 16, "text", "String", "text" },
                new object[] { 18 << 16 | 1, new DptSceneControl(true, 5), "Byte", 133L },
                new object[] { 26 << 16 | 1, new DptSceneInfo(true, 10), "Byte", 74L },
                new object[] { 232 << 16 | 600, new DptColourRGB(0x12, 0xAB, 0x34), "DWord", 0x12AB34L },
            };
            for (var i = 0; i < cases.Length; i++)
            {
                // Each case uses its own CO, numbered from 1, so no DPT cached from an earlier
                // case can apply.
                var co = (uint) i + 1;
                _peer.Dpts[co] = (int) cases[i][0];
                var written = WrittenValue(co, cases[i][1]);
                Assert.Equal(cases[i][2], (string) written["Type"]);
                // JValue.Value keeps Json.NET's parsed type, with integers as long and reals as
                // double, so the expected values are written as long and double to compare equal.
                Assert.Equal(cases[i][3], ((JValue) written["Value"]).Value);
            }
        }

        [Fact]
        public void WriteValueRefusesWhatItCannotConvert()
        {
            // The DPTs set here are 4.x, which has no conversion; 8.x, a signed 16-bit type that
            // 40000 overflows; and 1.x Boolean, which refuses null and "yes".
            _peer.Dpts[1] = 4 << 16;
            _peer.Dpts[2] = 8 << 16;
            _peer.Dpts[3] = 1 << 16;
            Assert.Throws<NotSupportedException>(() => _app.Connector.WriteValue(1, "a"));
            Assert.Throws<OverflowException>(() => _app.Connector.WriteValue(2, "40000"));
            Assert.Throws<ArgumentNullException>(() => _app.Connector.WriteValue(3, null));
            Assert.Throws<FormatException>(() => _app.Connector.WriteValue(3, "yes"));
        }

        [Fact]
        public void WriteValueTurnsTheConnectorsKnownErrorCodesIntoArgumentOutOfRange()
        {
            // GetCoDpt answers 16.000, so any string passes conversion. Every other request fails
            // with the written string as its Error, letting the test choose the error code.
            _peer.Answer = request => request.Method == "GetCoDpt"
                ? new Response { Result = 16 << 16 }
                : new Response { Result = false, Error = (string) request.ParameterList[1].Value };
            var refused = Assert.Throws<ArgumentOutOfRangeException>(() => _app.Connector.WriteValue(1, "InvalidCO"));
            Assert.Contains("InvalidCO", refused.Message);
            // An unknown code is only logged.
            _app.Connector.WriteValue(1, "NotACode");
        }

        [Fact]
        public void ValuesFromTheBusReachTheAppByWireTypeAndDptAndAreAcknowledged()
        {
            // The columns are the CO's DPT, the wire type, the wire value and the value the app
            // must receive. For 8.x, 40000 wraps to 40000 - 65536 = -25536; for 6.x, 255 becomes
            // -1. The string "NaN" decodes to double.NaN, which xUnit's Equal treats as equal to
            // itself.
            var cases = new[]
            {
                new object[] { 1 << 16, "Boolean", true, true },
                new object[] { 2 << 16, "Byte", 3, new DptControl(true, true) },
                new object[] { 3 << 16 | 7, "Byte", 11, new DptControlDimmingBlinds(true, 3) },
                new object[] { 5 << 16, "Byte", 200, (byte) 200 },
                new object[] { 6 << 16, "Byte", 255, (sbyte) -1 },
                new object[] { 18 << 16, "Byte", 133, new DptSceneControl(true, 5) },
                new object[] { 26 << 16, "Byte", 74, new DptSceneInfo(true, 10) },
                new object[] { 7 << 16, "Word", 40000, (ushort) 40000 },
                new object[] { 9 << 16 | 1, "Float", 21.5, 21.5 },
                new object[] { 9 << 16 | 1, "Float", "NaN", double.NaN },
                new object[] { 12 << 16, "DWord", 4000000000, 4000000000u },
                new object[] { 232 << 16 | 600, "DWord", 0x12AB34, new DptColourRGB(0x12, 0xAB, 0x34) },
                new object[] { 13 << 16, "Long", -5, -5 },
                new object[] { 8 << 16, "Long", 40000, (short) -25536 },
                new object[] { 16 << 16, "String", "text", "text" },
                new object[] { 10 << 16 | 1, "TimeOfDay", "13:05:30 2", new DptTimeOfDay(13, 5, 30, DayOfWeek.Tuesday) },
                // The form the host itself writes, which Json.NET reads as a DateTime.
                new object[] { 11 << 16 | 1, "DateTime", "2026-12-14T10:30:00", new DateTime(2026, 12, 14, 10, 30, 0) },
            };
            for (var i = 0; i < cases.Length; i++)
            {
                var co = (uint) i + 1;
                _peer.Dpts[co] = (int) cases[i][0];
                // SendValue returns the Id of the OnValueReceived request, and the host must
                // acknowledge it with a Response carrying that Id.
                var id = _peer.SendValue(co, (string) cases[i][1], cases[i][2]);
                Assert.Equal("OnValueReceived " + co, _app.NextCall());
                object value;
                // Waits up to 5000 ms for the decoded value.
                Assert.True(_app.Values.TryTake(out value, 5000));
                Assert.Equal(cases[i][3], value);
                Assert.Equal(id, (string) _peer.Next(MsgType.Response, null)["Id"]);
            }
        }

        [Fact]
        public void ValuesThatCannotBeDecodedAreNeitherHandedOnNorAcknowledged()
        {
            _peer.Dpts[1] = 5 << 16;
            // A good value first, which also caches the CO's DPT.
            Assert.Equal(_peer.SendValue(1, "Byte", 0), (string) _peer.Next(MsgType.Response, null)["Id"]);
            Assert.Equal("OnValueReceived 1", _app.NextCall());
            Assert.Equal((byte) 0, _app.Values.Take());
            // Four values that must be dropped: a day field of 8, a time without seconds and day,
            // 256 for a Byte, and an unknown wire type. Because the next call and the next
            // response both belong to the good value, none of these reached the app or was
            // answered.
            _peer.SendValue(1, "TimeOfDay", "13:05:30 8");
            _peer.SendValue(1, "TimeOfDay", "13:05");
            _peer.SendValue(1, "Byte", 256);
            _peer.SendValue(1, "Unknown", 1);
            var good = _peer.SendValue(1, "Byte", 1);
            Assert.Equal("OnValueReceived 1", _app.NextCall());
            Assert.Equal((byte) 1, _app.Values.Take());
            Assert.Equal(good, (string) _peer.Next(MsgType.Response, null)["Id"]);
        }

        [Fact]
        public void QueriesReturnTheConnectorsAnswers()
        {
            _peer.Answer = request =>
            {
                var number = Convert.ToUInt32(request.ParameterList[0].Value);
                switch (request.Method)
                {
                    case "GetCoDpt": return new Response { Result = number == 1 ? 9 << 16 | 1 : 0 };
                    case "IsCoActive": return new Response { Result = number == 1 };
                    case "GetIpParameter": return new Response { Result = "192.168.1." + number };
                    case "GetNumberParameter": return new Response { Result = 40 + number };
                    default: return new Response { Result = "text " + number };
                }
            };
            var connector = _app.Connector;
            Assert.Equal(new DataPointType(9, 1), connector.GetCoDpt(1));
            Assert.Throws<ArgumentException>(() => connector.GetCoDpt(2));
            Assert.True(connector.IsCoActive(1));
            Assert.False(connector.IsCoActive(2));
            Assert.Equal(IPAddress.Parse("192.168.1.2"), connector.GetIpParameter(2));
            Assert.Equal(43, connector.GetNumberParameter(3));
            Assert.Equal("text 10", connector.GetTextParameter(10));
        }

        [Fact]
        public void CoAndParameterNumbersOutsideTheirRangesAreRefused()
        {
            var connector = _app.Connector;
            // 0 and 65 are the CO numbers just outside 1 to 64; each must throw before anything is
            // sent.
            foreach (var co in new uint[] { 0, 65 })
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.WriteValue(co, 1));
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.SendValueReadRequest(co));
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.GetCoDpt(co));
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.IsCoActive(co));
            }
            // 0 and 11 are the parameter numbers just outside 1 to 10.
            foreach (var num in new uint[] { 0, 11 })
            {
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.GetIpParameter(num));
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.GetNumberParameter(num));
                Assert.Throws<ArgumentOutOfRangeException>(() => connector.GetTextParameter(num));
            }
        }

        [Fact]
        public void ControlsAndReadRequestsReachTheConnector()
        {
            var connector = _app.Connector;
            connector.SetRunLedCode(3);
            Assert.Equal(3, (int) _peer.Next(MsgType.Request, "SetRunLedCode")["ParameterList"][0]["Value"]);
            connector.TriggerTrafficLed();
            _peer.Next(MsgType.Request, "TriggerTrafficLed");
            connector.SetDnsServer(IPAddress.Parse("10.1.2.3"));
            // The DNS server goes out as a String parameter in dotted form, while the read request
            // sends the CO as a DWord.
            var dns = _peer.Next(MsgType.Request, "SetDnsServer")["ParameterList"][0];
            Assert.Equal("String", (string) dns["Type"]);
            Assert.Equal("10.1.2.3", (string) dns["Value"]);
            connector.SendValueReadRequest(7);
            var read = _peer.Next(MsgType.Request, "SendValueReadRequest")["ParameterList"][0];
            Assert.Equal("DWord", (string) read["Type"]);
            Assert.Equal(7, (int) read["Value"]);

            // An IPv6 address is refused with ArgumentException. A connector answer of Result
            // false makes SetDnsServer throw InvalidOperationException.
            Assert.Throws<ArgumentException>(() => connector.SetDnsServer(IPAddress.IPv6Loopback));
            _peer.Answer = request => new Response { Result = false };
            Assert.Throws<InvalidOperationException>(() => connector.SetDnsServer(IPAddress.Parse("10.1.2.3")));
        }

        [Fact]
        public void DeviceFactsAreReadFromThisLinuxMachine()
        {
            var connector = _app.Connector;
            Assert.True(connector.IsRunningOnVellaTor);
            Assert.Equal("/opt/userdata/iscAppConfig/1", connector.ConfigRootPath);
            Assert.True(Directory.Exists(connector.ConfigRootPath));
            Assert.Equal("/opt/card", connector.SdCardPath);
            Assert.Equal(File.ReadAllText("/proc/mounts").Contains("/opt/card"), connector.IsSdCardPresent);
            // The expected port is the first existing path among /dev/ttyUSB0 to /dev/ttyUSB50, or
            // an empty string if none exists.
            var serialPort = Enumerable.Range(0, 51).Select(i => "/dev/ttyUSB" + i).FirstOrDefault(File.Exists) ?? "";
            Assert.Equal(serialPort, connector.SerialPortName);
            Assert.Equal(serialPort != "", connector.IsSerialPortPresent);
            // Without this sysfs file, resetting the USB configuration must report false.
            if (!File.Exists("/sys/bus/usb/devices/usb1/bConfigurationValue"))
                Assert.False(connector.ResetUsbConfiguration());
        }
    }

    /// <summary>
    /// The UdpConnection alone, against a socket that only collects what it is sent.
    /// </summary>
    public class UdpConnectionTests
    {
        [Fact]
        public void DisposeSaysGoodByeAndEndsTheReceiveLoopWithOrWithoutStop()
        {
            // Port 0 lets the OS choose a free port. The 5000 ms receive timeout makes a missing
            // GoodBye throw instead of hanging the test.
            using (var sink = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                sink.Client.ReceiveTimeout = 5000;
                var port = ((IPEndPoint) sink.Client.LocalEndPoint).Port;
                // The receive thread is private, so reflection is used to check that it ended.
                var receiveThread = typeof(UdpConnection).GetField("_receiveThread", BindingFlags.NonPublic | BindingFlags.Instance);

                var connection = new UdpConnection(IPAddress.Loopback, port);
                connection.Dispose();
                var remote = new IPEndPoint(IPAddress.Any, 0);
                // The GoodBye is sent as this exact literal text, with no MsgType digit in front.
                Assert.Equal("{ \"GoodBye\" }", Encoding.UTF8.GetString(sink.Receive(ref remote)));
                Assert.True(((Thread) receiveThread.GetValue(connection)).Join(5000));

                var stopped = new UdpConnection(IPAddress.Loopback, port);
                stopped.Stop();
                stopped.Dispose();
                // IsAlive is checked straight after Dispose, with no Join, so Stop followed by
                // Dispose must already have ended the thread.
                Assert.False(((Thread) receiveThread.GetValue(stopped)).IsAlive);
            }
        }
    }
}
