/*
 * Call sent or received with an Id for matching its response; Valid allows a null ParameterList.
 */
using Newtonsoft.Json;

namespace IscAppConnectorHost.Messages
{
    public class Request
    {
        public string Id;
        public string Method;
        public Parameter[] ParameterList;

        public bool Valid()
        {
            return (Method != null) && (Id != null);
        }

    }
}
