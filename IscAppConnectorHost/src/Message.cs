/*
 * Numeric message types that prefix each datagram as one digit, plus delegate types for the
 * connection's events.
 */
using Newtonsoft.Json;

namespace IscAppConnectorHost
{
    public enum MsgType
    {
        None = 0,
        Response = 1,
        Request = 2,
        Status = 3
    }

    public delegate void MsgReceived(string msg);

    public delegate void RequestReceived(Messages.Request request);

    public delegate void StatusReceived(Messages.StatusMessage status);
}
