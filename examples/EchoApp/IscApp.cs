using System;
using IIscAppLoaderInterfaces;

namespace EchoApp
{
    /// <summary>
    /// An example app: it reads its parameters, sets the LED and DNS server from them, asks for
    /// CO 1's value and writes every value it receives on to the next CO.
    /// </summary>
    public class IscApp : IIscApp
    {
        private IIscAppConnector _connector;

        public void Init(IIscAppConnector iscAppConn)
        {
            _connector = iscAppConn;
        }

        public void Run()
        {
            Console.WriteLine("EchoApp: ConfigRootPath {0}, running on the device {1}", _connector.ConfigRootPath, _connector.IsRunningOnVellaTor);
            Console.WriteLine("EchoApp: SD card present {0} at {1}", _connector.IsSdCardPresent, _connector.SdCardPath);
            Console.WriteLine("EchoApp: serial port present {0}, name '{1}'", _connector.IsSerialPortPresent, _connector.SerialPortName);

            var ip = _connector.GetIpParameter(1);
            var number = _connector.GetNumberParameter(1);
            var text = _connector.GetTextParameter(1);
            Console.WriteLine("EchoApp: parameters IP {0}, number {1}, text '{2}'", ip, number, text);

            _connector.SetRunLedCode(number);
            _connector.SetDnsServer(ip);
            _connector.SendValueReadRequest(1);
        }

        public void Exit()
        {
            Console.WriteLine("EchoApp: Exit");
        }

        public object GetValue(uint coId)
        {
            // The host does not ask apps for values.
            return null;
        }

        public void OnValueReceived(uint coId, object value)
        {
            Console.WriteLine("EchoApp: CO {0} received {1} ({2})", coId, value, value.GetType().Name);
            _connector.TriggerTrafficLed();
            if (_connector.IsCoActive(coId + 1))
            {
                _connector.WriteValue(coId + 1, value);
            }
        }
    }
}
