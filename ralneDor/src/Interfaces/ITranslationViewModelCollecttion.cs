using System.Collections.ObjectModel;

namespace ralneDor.Interfaces
{
	/// <summary>
	/// The rows of a translation window and the deletion of one of them.
	/// </summary>
	public interface ITranslationViewModelCollecttion
	{
		ObservableCollection<ITranslationViewModel> TranslationCollection { get; }

		void DeleteTranslation(ITranslationViewModel viewModel);
	}
}
