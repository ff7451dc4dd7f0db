/*
 * Lifecycle states of a loaded app; Main blocks until the host reports Exit.
 */
using IscAppConnectorHost.Messages;
using IIscAppLoaderInterfaces;

namespace IscAppConnectorHost
{
    public enum AppState
    {
        None,
        Initialized,
        Running,
        Exit
    }
}
