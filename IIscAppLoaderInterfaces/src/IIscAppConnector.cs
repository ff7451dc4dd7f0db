using System;
using System.Net;

namespace IIscAppLoaderInterfaces
{
    /// <summary>
    /// Interface of the IscConnector as seen from an IscApp.
    /// </summary>
    public interface IIscAppConnector
    {
        /// <summary>
        /// Returns the root path for configuration files. Every config file used by an application is relativ to the configuration root path. It can be considered
        /// as the current directory when opening an application configuration file. 
        /// </summary>
        string ConfigRootPath { get; }

        /// <summary>
        /// Sends a read request for the value of a communication object to the bus.
        /// </summary>
        /// <param name="coId"></param>
        void SendValueReadRequest(uint coId);

        /// <summary>
        /// Writes the value of a communication object to the bus
        /// </summary>
        /// <param name="coId">Number of the communication object</param>
        /// <param name="value">Value that is written out to the bus</param>
        void WriteValue(uint coId, Object value);

        /// <summary>
        /// Gets the datapoint type of one communication object.
        /// </summary>
        /// <param name="coId">Number of the communication object</param>
        /// <returns>Datapoint type of the communication object</returns>
        DataPointType GetCoDpt(uint coId);

        /// <summary>
        /// Checks whether a com object is active or not. A com object is active if it is in the project configuration.
        /// </summary>
        /// <param name="coId">Number of the communication object to check.</param>
        /// <returns>True if the communication object is active, false otherwise.</returns>
        bool IsCoActive(uint coId);

        /// <summary>
        /// Gets an ipAddress parameter value of the parameters configured via web gui
        /// </summary>
        /// <param name="num">Number of the parameter</param>
        /// <returns>Value of the parameter</returns>
        IPAddress GetIpParameter(uint num);

        /// <summary>
        /// Gets a Number parameter value of the parameters configured via web gui
        /// </summary>
        /// <param name="num">Number of the parameter</param>
        /// <returns>Value of the parameter</returns>
        int GetNumberParameter(uint num);

        /// <summary>
        /// Gets a Text parameter value of the parameters configured via web gui
        /// </summary>
        /// <param name="num">Number of the parameter</param>
        /// <returns>Value of the parameter</returns>
        string GetTextParameter(uint num);

        /// <summary>
        /// Sets the number of times the run status led should be blinking.
        /// </summary>
        /// <param name="count">Indicates the number of times the led should be blinking</param>
        void SetRunLedCode(int count);

        /// <summary>
        /// Triggers the traffic led to activity state for 50ms and then resumes the current state.
        /// </summary>
        void TriggerTrafficLed();

        /// <summary>
        /// Allows to set the dns-server address
        /// </summary>
        /// <param name="ipAddress"></param>
        void SetDnsServer(IPAddress ipAddress);

        /// <summary>
        /// Returns the name of the serial port if it is used by IscConnector (e.g. ttyS1)
        /// </summary>
        string SerialPortName { get; }

        /// <summary>
        /// Returns true if a serial port device for serial port 1 is found, false otherwise
        /// </summary>
        /// <value><c>true</c> if this instance is serial port present; otherwise, <c>false</c>.</value>
        bool IsSerialPortPresent { get; }

        /// <summary>
        /// Returns true if IscApp is running on a SmartConnect device
        /// </summary>	
        bool IsRunningOnVellaTor { get; }

        /// <summary>
        /// Returns true if external sd card is connected
        /// </summary>
        bool IsSdCardPresent { get; }

        /// <summary>
        /// Returns path to sd card, or null if no sd card present
        /// </summary>
        string SdCardPath { get; }

        /// <summary>
        /// Resets usb configuration to default state (no config files are deleted).
        /// </summary>
        bool ResetUsbConfiguration();
    }
}
