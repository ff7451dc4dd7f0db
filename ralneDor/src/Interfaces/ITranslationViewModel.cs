namespace ralneDor.Interfaces
{
	/// <summary>
	/// One row of a translation window.
	/// </summary>
	public interface ITranslationViewModel
	{
		string Language { get; }
	}
}
