namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Interface for an IscApp that will be executable on the Loader.
	/// </summary>
	public interface IIscApp
	{
		/// <summary>
		/// First method that is called on an IscApp after the constructor has been called. 
		/// <para>
		/// Used for initialization of the IscApp
		/// </para>
		/// </summary>
		/// <param name="iscAppConn">IIscAppConnector as interface for the component that interacts with the bus</param>
		void Init(IIscAppConnector iscAppConn);

		/// <summary>
		/// Called after the initialization has succeeded
		/// 
		/// </summary>
		void Run();

		/// <summary>
		/// Called before IscApp gets unloaded. Can be used to do cleanup tasks.
		/// 
		/// </summary>
		void Exit();

		/// <summary>
		/// Called when value should be returned
		/// </summary>
		/// <param name="coId">Object id of the requested value</param>
		/// <returns>Value of the communication object with the requested Object id</returns>
		object GetValue(uint coId);

		/// <summary>
		/// Called when a new value was received
		/// </summary>
		/// <param name="coId">Object id of the communication object the new received value belongs to.</param>
		/// <param name="value">The new value.</param>
		void OnValueReceived(uint coId, object value);

	}
}
