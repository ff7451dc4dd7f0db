/*
 * Exchanges JSON messages with the connector app over UDP, each datagram prefixed by one digit
 * that selects Request, Response or Status. A background thread started by the constructor reads
 * datagrams and drops those from other addresses. It hands requests and status messages to event
 * handlers on pool tasks and puts responses into a buffer keyed by Id. SendAndReceive sends a
 * request and waits on that buffer until its Id appears, so it depends on the receive thread
 * filling it. Stop or Dispose set a shared stop flag under a lock and close the socket, which ends
 * the receive loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IscAppConnectorHost.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IscAppConnectorHost
{
    internal sealed class UdpConnection : IConnection
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Also serves as the lock object guarding _stopReceiveThread between the receive thread
        /// and Stop or Dispose.
        /// </summary>
        private readonly Thread _receiveThread;
        /// <summary>
        /// Responses waiting to be claimed, keyed by Id; the dictionary is also the monitor that
        /// Receive pulses and SendAndReceive waits on.
        /// </summary>
        private readonly Dictionary<string, Response> _responseBuffer;
        private readonly UdpClient _udpClient;

        /// <summary>
        /// Every send goes to this endpoint, and only datagrams from its address are accepted; the
        /// sender's port is not compared on receipt.
        /// </summary>
        private readonly IPEndPoint _connectorAppEndpoint;

        private int _receivePort;

        /// <summary>
        /// Read and written only under the lock on _receiveThread.
        /// </summary>
        private bool _stopReceiveThread;
        

        public UdpConnection(IPAddress connectorAppAddress, int connectorAppPort)
        {
            _connectorAppEndpoint = new IPEndPoint(connectorAppAddress, connectorAppPort);

            //Use random port for receive thread
            _udpClient = new UdpClient(0, AddressFamily.InterNetwork);
            // Port 0 lets the OS pick a free port, so the actual number is read back from the
            // bound socket.
            ReceivePort = ((IPEndPoint)_udpClient.Client.LocalEndPoint).Port;

            _responseBuffer = new Dictionary<string, Response>();

            _stopReceiveThread = false;

            // Background thread, so it does not keep the process alive. It starts here, so
            // datagrams may arrive before any handler subscribes, and the null-conditional invoke
            // then drops those requests or status messages unhandled.
            _receiveThread = new Thread(Receive)
            {
                IsBackground = true,
                Name = "ReceiveThread"
            };
            _receiveThread.Start();
        }

        #region Properties

        public int ReceivePort
        {
            get { return _receivePort; }
            private set
            {
                if (value > 65536 || value < 1)
                {
                    throw new ArgumentOutOfRangeException("value", "Port number must be between 1 and 65536");
                }
                _receivePort = value;
            }
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            // Sets the stop flag as Stop does, so the receive loop ends once Close makes Receive
            // throw. After Stop the socket is already closed and there is nothing left to do.
            lock (_receiveThread)
            {
                if (_stopReceiveThread)
                    return;
                _stopReceiveThread = true;
            }

            // Raw text with no type digit, sent before Close because sending on a closed UdpClient
            // throws.
            SendMsg("{ \"GoodBye\" }");

            try
            {
                _udpClient.Close();
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to close UDP connection: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs until Stop or Dispose sets _stopReceiveThread. Any failure within one iteration,
        /// such as an empty datagram, a non-digit type or bad JSON, is logged at debug level and
        /// only drops that datagram.
        /// </summary>
        private void Receive()
        {
            try
            {
                // Overwritten by each Receive call with the sender's address and port.
                var remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);

                var stopReceiving = false;

                do
                {
                    try
                    {
                        // Receive blocks until data is received
                        var data = _udpClient.Receive(ref remoteEndpoint);

                        // A datagram that arrives after the stop flag is set is discarded, and the
                        // break leaves the do loop itself.
                        lock (_receiveThread)
                        {
                            if (_stopReceiveThread)
                                break;
                        }

                        // Only messages from the connector app are processed
                        if (!remoteEndpoint.Address.Equals(_connectorAppEndpoint.Address))
                        {
                            Log.WarnFormat("Ignored message from unexpected endpoint {0}", remoteEndpoint);
                            continue;
                        }

                        var msgAsText = Encoding.UTF8.GetString(data);

                        Log.Debug($"Received: {msgAsText}");

                        // convert first digit in int and cast it directly to enum value
                        var type = msgAsText.Substring(0, 1);
                        var content = msgAsText.Substring(1);

                        // E.g. "2{...}" gives 2, a Request. A digit outside the enum, such as 7,
                        // still casts and lands in the default branch, which only logs it.
                        var msgType = (MsgType)Convert.ToInt32(type);

                        Action<object> actionRequest = null;
                        Action<object> actionStatus = null;

                        switch (msgType)
                        {
                            case MsgType.Request:
                                // Decode request: 
                                var request = JsonConvert.DeserializeObject<Request>(content);

                                // Process with new thread
                                // Sending response must finished within 3 sec!!!
                                if (!request.Valid()) break;

                                if (actionRequest == null)
                                {
                                    actionRequest = obj =>
                                    {
                                        Log.Debug("Start Task for received Request");

                                        if (!(obj is Request requestInner))
                                        {
                                            Log.Debug("Ups, Request expected but something else received ");
                                            return;
                                        }

                                        OnRequestReceived?.Invoke(request);

                                        Log.Debug("End Task for received Request");

                                    };
                                }

                                var receiveTask = new Task(actionRequest, request);
                                receiveTask.Start();

                                break;

                            case MsgType.Response:
                                // Decode response:
                                var response = JsonConvert.DeserializeObject<Response>(content);

                                if (!response.Valid()) break;

                                lock (_responseBuffer)
                                {
                                    // A second response whose Id is already buffered makes Add
                                    // throw; the inner catch logs it at debug level, and that
                                    // datagram is lost.
                                    _responseBuffer.Add(response.Id, response);
                                    // PulseAll wakes every waiting SendAndReceive call, and each
                                    // one rechecks the buffer for its own Id.
                                    Monitor.PulseAll(_responseBuffer);
                                }
                                break;

                            case MsgType.Status:
                                // Decode status message:
                                var status = JsonConvert.DeserializeObject<StatusMessage>(content);

                                // Process with new thread
                                // Sending response must finished within 3 sec!!!
                                if (!status.Valid()) break;

                                if (actionStatus==null)
                                {
                                    actionStatus = obj =>
                                    {
                                        Log.Debug("Start Task for received StatusMessage");

                                        if (!(obj is StatusMessage statusInner))
                                        {
                                            Log.Debug("Ups, StatusMessage expected but something else received ");
                                            return;
                                        }

                                        OnStatusReceived?.Invoke(status);

                                        Log.Debug("End Task for received StatusMessage");

                                    };
                                }

                                var statusTask = new Task(actionStatus, status);
                                statusTask.Start();

                                break;

                            // Digit 0, which Send writes for objects that are not a Request,
                            // Response or StatusMessage.
                            case MsgType.None:
                                // One invalid message received, ignore
                                break;

                            default:
                                // The body is passed as task state and logged as an error off the
                                // receive thread.
                                var taskError = new Task(obj =>
                                {

                                    Log.Debug("Start Task for received Message, with isn't a Request, Response or StatusMessage ");

                                    if (!(obj is string msgInner))
                                    {
                                        Log.Error("Ups, object expected but something else received ");
                                    }
                                    else
                                    {
                                        Log.ErrorFormat("Unexpected message received: {0}", msgInner);
                                    }

                                    Log.Debug("End Task for received Message");

                                }, content);
                                taskError.Start();

                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        //Log only in debug, because problems seen at shutdown
                        Log.Debug(ex.Message);
                    }

                    // Re-read after every datagram or exception. Once Stop or Dispose closes the
                    // socket, Receive throws, and this check ends the loop.
                    lock (_receiveThread)
                    {
                        stopReceiving = _stopReceiveThread;
                    }

                } while (!stopReceiving);
            }
            catch (Exception ex)
            {
                // Reached only if something outside the per-datagram try throws; the receive
                // thread then ends.
                Log.Error(ex.Message);
            }
        }

        public event RequestReceived OnRequestReceived;

        public event StatusReceived OnStatusReceived;
                
        /// <summary>
        /// Prefixes the JSON with the type digit, e.g. a Response becomes "1{...}", while any other
        /// object type gets 0.
        /// </summary>
        public void Send(object obj)
        {
            if (Log.IsDebugEnabled)
                Log.DebugFormat("Convert Object {0} to JSON", obj);

            // add serialization info to the string for send
            MsgType type = MsgType.None;
            if (obj is Request)
            {
                type = MsgType.Request;
            }
            else if (obj is StatusMessage)
            {
                type = MsgType.Status;
            }
            else if (obj is Response)
            {
                type = MsgType.Response;
            }

            // Convert object to JSON without formatting (no indent)
            // Use IsoDateTimeConverter specific for datetime values
            var msgString = (JsonConvert.SerializeObject(obj, new JsonConverter[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-ddTHH:mm:ss" } }));

            // prepend the msg type number
            msgString = (int) type + msgString;

            var data = Encoding.UTF8.GetBytes(msgString);

            if (Log.IsDebugEnabled)
                Log.DebugFormat("Send: {0}", msgString);

            // UDP gives no delivery confirmation, so a lost request shows up only as a timeout in
            // SendAndReceive.
            _udpClient.Send(data, data.Length, _connectorAppEndpoint);
        }


        /// <summary>
        /// Sends the text as is, without a type digit or JSON encoding.
        /// </summary>
        public void SendMsg(string msg)
        {
            var data = Encoding.UTF8.GetBytes(msg);

            _udpClient.Send(data, data.Length, _connectorAppEndpoint);
        }

        /// <summary>
        /// The caller must set a unique request Id beforehand, since the response is matched only
        /// by Id.
        /// </summary>
        public Response SendAndReceive(Request request)
        {
            Log.Debug($"SendAndReceive ThreadName {Thread.CurrentThread.Name}");
            
            // Sent before taking the lock; a response that arrives first stays in the buffer, and
            // the ContainsKey check finds it without waiting.
            Send(request);

            //Wait for response msg of this id
            lock (_responseBuffer)
            {
                var id = request.Id;
                while (!_responseBuffer.ContainsKey(id))
                {
                    Log.Debug($"Wait {Thread.CurrentThread.Name}");

                    // Wait releases the lock while blocked. The 10 s limit applies to each wait,
                    // so pulses for other Ids restart it and the total wait can be longer.
                    var msgReceived = Monitor.Wait(_responseBuffer, 10000);
                    if (!msgReceived)
                    {
                        var sMsg = $"No response received for Id {id} with in {10000} ms";
                        Log.Error(sMsg);
                        throw new TimeoutException(sMsg);
                    }
                }

                var response = _responseBuffer[id];

                // Removing the entry keeps the buffer from growing and lets the same Id be matched
                // again later.
                _responseBuffer.Remove(id);

                return response;
            }
        }

        /// <summary>
        /// Closes the socket first so that the blocked Receive call throws, then sets the flag so
        /// that the loop exits; unlike Dispose, no GoodBye is sent.
        /// </summary>
        public void Stop()
        {
            //Closing client result in exception, but close thread anyway
            _udpClient.Close();

            //Stop receive Thread
            lock (_receiveThread)
            {
                _stopReceiveThread = true;
            }
            // Blocks until the receive loop sees the flag; the loop may pass through several
            // failing Receive calls before that.
            _receiveThread.Join();
        }
        #endregion
    }
}
