/*
 * Stands in for the connector app in host tests. A loopback UDP socket is read by a background
 * thread that parses each datagram (one MsgType digit, then JSON), answers requests and queues
 * every message for Next. The test thread and the receive thread share the queue, Host and Answer.
 * Send needs Host, which is set only once the host's Hello arrives, so a test waits for Hello,
 * usually through Handshake, before sending anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IscAppConnectorHost;
using IscAppConnectorHost.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the device's connector app on loopback: records every datagram, answers requests
    /// through Answer and sends what a test asks for to the host that said Hello.
    /// </summary>
    internal sealed class ConnectorPeer : IDisposable
    {
        private readonly UdpClient _udp;
        /// <summary>
        /// Unbounded queue filled by the receive thread and drained by Next; a message that Next
        /// takes without matching is gone for good.
        /// </summary>
        private readonly BlockingCollection<JObject> _received = new BlockingCollection<JObject>();
        private int _lastId;

        /// <summary>Each CO's DPT as GetCoDpt answers it: main in the upper 16 bits, sub in the lower.</summary>
        public readonly Dictionary<uint, int> Dpts = new Dictionary<uint, int>();

        /// <summary>Answers a request with a Response; null sends no answer.</summary>
        public Func<Request, Response> Answer;

        public IPEndPoint Host;

        public ConnectorPeer(int port = 0)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            // The default answer looks up the CO number from the first parameter in Dpts, so a
            // test must fill Dpts for every CO the host will query; any other request gets true.
            Answer = request => request.Method == "GetCoDpt"
                ? new Response { Result = Dpts[Convert.ToUInt32(request.ParameterList[0].Value)] }
                : new Response { Result = true };
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint) _udp.Client.LocalEndPoint).Port; }
        }

        private void Receive()
        {
            // Dispose closes the socket, which makes the blocked Receive throw; both caught
            // exception kinds end the thread quietly.
            try
            {
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var text = Encoding.UTF8.GetString(_udp.Receive(ref remote));
                    var message = JObject.Parse(text.Substring(1));
                    message["MsgType"] = text.Substring(0, 1);
                    // Replies go to the sender's IP but to the port named in the Hello body, the
                    // port the host listens on, rather than the port it sent from.
                    if ((string) message["MessageType"] == "Hello")
                        Host = new IPEndPoint(remote.Address, (int) message["Port"]);
                    // Compares the leading character with the enum's digit, which holds for
                    // single-digit MsgType values.
                    if (text[0] == '0' + (int) MsgType.Request && Answer != null)
                    {
                        var response = Answer(message.ToObject<Request>());
                        if (response != null)
                        {
                            response.Id = (string) message["Id"];
                            Send(response);
                        }
                    }
                    // Queued only after answering, so when Next returns a request its response has
                    // already been sent.
                    _received.Add(message);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// The next message of this MsgType whose MessageType or Method is name; others before it
        /// are skipped.
        /// </summary>
        public JObject Next(MsgType type, string name, int timeoutMs = 15000)
        {
            JObject message;
            // The timeout applies to each take, so skipped messages can stretch the total wait
            // past timeoutMs; a null name matches any message of the type.
            while (_received.TryTake(out message, timeoutMs))
            {
                if ((string) message["MsgType"] == ((int) type).ToString() &&
                    (name == null || (string) (message["MessageType"] ?? message["Method"]) == name))
                    return message;
            }
            throw new TimeoutException("No " + type + " " + name + " within " + timeoutMs + " ms");
        }

        public void Handshake()
        {
            Next(MsgType.Status, "Hello");
            Send(new StatusMessage { MessageType = "HelloAgain", State = AppState.Running });
        }

        public string SendValue(uint co, string type, object value)
        {
            // Ids run Peer_1, Peer_2 and so on and are unique across threads; the id is returned
            // so the test can match the host's response.
            var id = "Peer_" + Interlocked.Increment(ref _lastId);
            Send(new Request
            {
                Id = id,
                Method = "OnValueReceived",
                ParameterList = new[] { new Parameter { Type = "DWord", Value = co }, new Parameter { Type = type, Value = value } }
            });
            return id;
        }

        public void Send(object message)
        {
            Assert.NotNull(Host);
            var type = message is Request ? MsgType.Request : message is Response ? MsgType.Response : MsgType.Status;
            var data = Encoding.UTF8.GetBytes((int) type + JsonConvert.SerializeObject(message));
            _udp.Send(data, data.Length, Host);
        }

        public void Dispose()
        {
            _udp.Close();
        }
    }
}
