/*
 * Status report; Valid rejects only an empty MessageType, so a null one passes.
 */
using Newtonsoft.Json;

namespace IscAppConnectorHost.Messages
{
    public class StatusMessage
    {
        public string MessageType;
        public int Port;
        public AppState State;

        public bool Valid()
        {
            return (MessageType != "");
        }

    }
}
