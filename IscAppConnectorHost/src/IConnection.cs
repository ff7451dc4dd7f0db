/*
 * Transport contract for exchanging Request, Response and StatusMessage objects with the connector
 * app, with events for incoming requests and status.
 */
using System;
using IscAppConnectorHost.Messages;

namespace IscAppConnectorHost
{
    internal interface IConnection : IDisposable
    {
        event RequestReceived OnRequestReceived;

        event StatusReceived OnStatusReceived;

        void Send(object obj);

        void SendMsg(string msg);

        Response SendAndReceive(Request request);

        void Stop();

        int ReceivePort { get; }

    }
}
