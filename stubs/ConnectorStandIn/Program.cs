// A plain stand-in for the device's native connector app, which these machines lack. It is not
// the device's program: it listens on UDP 127.0.0.1:52162, speaks the host's datagrams (one
// MsgType digit and JSON), answers the host's requests from a small table file and prints all
// it receives. Commands on standard input send values, an Exit request or a GoodBye status.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IscAppConnectorHost;
using IscAppConnectorHost.Messages;
using Newtonsoft.Json;

namespace ConnectorStandIn
{
    public static class Program
    {
        private const int ConnectorPort = 52162;
        private static readonly UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ConnectorPort));
        private static readonly Dictionary<string, string> Table = new Dictionary<string, string>();
        // The last value written to or sent for each CO, as the bus would hold it.
        private static readonly Dictionary<uint, Parameter> Values = new Dictionary<uint, Parameter>();
        private static IPEndPoint _host;
        private static int _lastId;

        public static void Main(string[] args)
        {
            // Each table line is "<kind> <number> <value>", e.g. "co 1 9.001" or "text 1 Hello".
            foreach (var line in File.ReadAllLines(args.Length > 0 ? args[0] : "table.txt"))
            {
                var parts = line.Split(new[] { ' ' }, 3);
                if (parts.Length == 3 && !line.StartsWith("#"))
                    Table[parts[0] + " " + parts[1]] = parts[2];
            }
            new Thread(Receive) { IsBackground = true }.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}. Commands: value <co> <type> <value> | exit | goodbye | quit", ConnectorPort);

            string command;
            while ((command = Console.ReadLine()) != null && command != "quit")
            {
                var words = command.Split(new[] { ' ' }, 4);
                if (words[0] == "value" && words.Length == 4)
                {
                    var co = uint.Parse(words[1]);
                    Values[co] = new Parameter { Type = words[2], Value = ParseValue(words[2], words[3]) };
                    SendValue(co);
                }
                else if (words[0] == "exit")
                    Send(new Request { Id = NextId(), Method = "Exit" });
                else if (words[0] == "goodbye")
                    Send(new StatusMessage { MessageType = "GoodBye", Port = ConnectorPort, State = AppState.Exit });
                else
                    Console.WriteLine("Unknown command: " + command);
            }
        }

        private static void Receive()
        {
            while (true)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var text = Encoding.UTF8.GetString(Udp.Receive(ref remote));
                Console.WriteLine("< " + text);
                if (text.StartsWith(((int) MsgType.Status).ToString()))
                {
                    var status = JsonConvert.DeserializeObject<StatusMessage>(text.Substring(1));
                    if (status.MessageType == "Hello")
                    {
                        _host = new IPEndPoint(remote.Address, status.Port);
                        Send(new StatusMessage { MessageType = "HelloAgain", Port = ConnectorPort, State = AppState.Running });
                    }
                }
                else if (text.StartsWith(((int) MsgType.Request).ToString()))
                {
                    _host = _host ?? remote;
                    var request = JsonConvert.DeserializeObject<Request>(text.Substring(1));
                    var response = Answer(request);
                    response.Id = request.Id;
                    Send(response);
                    uint co;
                    if (request.Method == "SendValueReadRequest" && Values.ContainsKey(co = Convert.ToUInt32(request.ParameterList[0].Value)))
                        SendValue(co);
                }
            }
        }

        private static Response Answer(Request request)
        {
            var parameters = request.ParameterList ?? new Parameter[0];
            var number = parameters.Length > 0 ? Convert.ToString(parameters[0].Value, CultureInfo.InvariantCulture) : "";
            string value;
            switch (request.Method)
            {
                case "GetCoDpt":
                    if (!Table.TryGetValue("co " + number, out value))
                        return new Response { Result = 0 };
                    var dpt = value.Split('.').Select(uint.Parse).ToArray();
                    return new Response { Result = (dpt[0] << 16) | (dpt.Length > 1 ? dpt[1] : 0) };
                case "IsCoActive":
                    return new Response { Result = Table.ContainsKey("co " + number) };
                case "GetIpParameter":
                    return new Response { Result = Lookup("ip " + number) };
                case "GetNumberParameter":
                    return new Response { Result = int.Parse(Lookup("number " + number) ?? "0") };
                case "GetTextParameter":
                    return new Response { Result = Lookup("text " + number) };
                case "WriteValue":
                    if (!Table.ContainsKey("co " + number))
                        return new Response { Result = false, Error = "InvalidCO" };
                    Values[uint.Parse(number)] = parameters[1];
                    Console.WriteLine("WriteValue: CO {0}, {1} {2}", number, parameters[1].Type, parameters[1].Value);
                    return new Response { Result = true };
                default:
                    // SetRunLedCode, TriggerTrafficLed, SetDnsServer and SendValueReadRequest.
                    Console.WriteLine("{0}({1})", request.Method, number);
                    return new Response { Result = true };
            }
        }

        private static string Lookup(string key)
        {
            string value;
            return Table.TryGetValue(key, out value) ? value : null;
        }

        private static object ParseValue(string type, string text)
        {
            switch (type)
            {
                case "Boolean":
                    return bool.Parse(text);
                case "Byte":
                case "Word":
                case "DWord":
                case "Long":
                    return long.Parse(text, CultureInfo.InvariantCulture);
                case "Float":
                    return text == "NaN" ? (object) text : double.Parse(text, CultureInfo.InvariantCulture);
                default:
                    // String, DateTime ("yyyy-MM-ddTHH:mm:ss") and TimeOfDay ("HH:MM:SS D").
                    return text;
            }
        }

        private static void SendValue(uint co)
        {
            Send(new Request
            {
                Id = NextId(),
                Method = "OnValueReceived",
                ParameterList = new[] { new Parameter { Type = "DWord", Value = co }, Values[co] }
            });
        }

        private static string NextId()
        {
            return "ConnectorApp_" + Interlocked.Increment(ref _lastId);
        }

        private static void Send(object message)
        {
            if (_host == null)
            {
                Console.WriteLine("No host has said Hello yet.");
                return;
            }
            var type = message is Request ? MsgType.Request : message is Response ? MsgType.Response : MsgType.Status;
            var text = (int) type + JsonConvert.SerializeObject(message);
            Console.WriteLine("> " + text);
            var data = Encoding.UTF8.GetBytes(text);
            Udp.Send(data, data.Length, _host);
        }
    }
}
