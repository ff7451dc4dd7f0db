namespace ralneDor.Interfaces
{
	/// <summary>
	/// One translation of a parameter's description.
	/// </summary>
	public interface IParameterTranslation
	{
		string lang { get; set; }

		string description { get; set; }
	}
}
