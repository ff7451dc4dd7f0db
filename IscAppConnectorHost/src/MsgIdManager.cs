/*
 * Hands out message Ids under a lock so that concurrent callers never share one; the first is
 * ConnectorHost_1, and each later call adds one.
 */
namespace IscAppConnectorHost
{
    internal class MsgIdManager
    {
        private readonly object _lockObj;
        private int _idCounter;

        #region Constructor

        public MsgIdManager()
        {
            _lockObj = new object();
            _idCounter = 0;
        }

        #endregion

        #region Methods

        public string NextId()
        {
            lock (_lockObj)
            {
                return $"ConnectorHost_{++_idCounter}";
            }
        }

        #endregion
    }
}
