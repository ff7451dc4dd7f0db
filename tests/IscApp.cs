using System.Collections.Concurrent;
using IIscAppLoaderInterfaces;

namespace Tests
{
    /// <summary>
    /// The app that the host loads from Tests.dll in the tests: it records the host's calls.
    /// </summary>
    public class IscApp : IIscApp
    {
        // Set by the host's Load, which creates the app before its first Hello goes out.
        public static IscApp Last;
        public readonly BlockingCollection<string> Calls = new BlockingCollection<string>();
        public readonly BlockingCollection<object> Values = new BlockingCollection<object>();
        public IIscAppConnector Connector;

        public IscApp()
        {
            Last = this;
        }

        public void Init(IIscAppConnector iscAppConn)
        {
            Connector = iscAppConn;
            Calls.Add("Init");
        }

        public void Run()
        {
            Calls.Add("Run");
        }

        public void Exit()
        {
            Calls.Add("Exit");
        }

        public object GetValue(uint coId)
        {
            return null;
        }

        public void OnValueReceived(uint coId, object value)
        {
            Calls.Add("OnValueReceived " + coId);
            Values.Add(value);
        }

        public string NextCall()
        {
            string call;
            return Calls.TryTake(out call, 15000) ? call : null;
        }
    }
}
