namespace IIscAppLoaderInterfaces
{
	///  <summary>
	/// /// Interface that defines a KNX value that can be used to represent it as an object value of well known KNX values
	/// 
	/// </summary>
    public interface IIscKnxValue
    {

		///  <summary>
		/// Method that returns the KNX value as an object that is used to communicate with the KNX bus
		/// 
		/// </summary>
		/// <returns>KNX value as an object that is used to communicate with the KNX bus</returns>
		object GetKnxValue();

    }
}
