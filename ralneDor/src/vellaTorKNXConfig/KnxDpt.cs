namespace ralneDor.vellaTorKNXConfig
{
    /// <summary>
    /// knx datapoint.
    /// </summary>
    public class KnxDpt
	{
		/// <summary>
		/// The bitlength (Size) of the DPT
		/// </summary>
		public coBitsize Size;

		/// <summary>
		/// The main number of the DPT
		/// </summary>
		public uint Main;

		/// <summary>
		/// The sub number of the DPT
		/// </summary>
		public uint Sub;

		/// <summary>
		/// The name of the DPT
		/// </summary>
		public string Name;

		/// <summary>
		/// the to string function of the DPT.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// For example, Main 9 and Sub 1 give "9.1 - Name". Sub is not zero-padded, so "9.001"
			// and "9.1" render the same.
			return $"{Main}.{Sub} - {Name}";
		}
	}
}
