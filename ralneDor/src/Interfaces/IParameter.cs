namespace ralneDor.Interfaces
{
	/// <summary>
	/// A parameter of the adapter configuration whose description can be translated.
	/// </summary>
	public interface IParameter
	{
		string description { get; }
	}
}
