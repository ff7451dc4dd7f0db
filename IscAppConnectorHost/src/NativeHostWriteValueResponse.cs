/*
 * Outcome codes for writing a value, with None as the zero default.
 */
namespace IscAppConnectorHost
{
    internal enum NativeHostWriteValueResponse
    {
        None,
        CommunicationDisabled,
        InvalidCO,
        IncompatibleType,
        InvalidKnxEncoding
    }
}
