/*
 * Reply matched to its Request by Id; Valid requires only Id, so Error and Result may be null.
 */
using Newtonsoft.Json;

namespace IscAppConnectorHost.Messages
{
    public class Response
    {
        public string Error { get; set; }

        public string Id { get; set; }

        public object Result { get; set; }

        public string ResultType { get; set; }

        public bool Valid()
        {
            return !(Id == null);
        }
    }
}
