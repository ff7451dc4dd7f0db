/*
 * Keeps an observable list of translation view models in step with the cotranslation array of one
 * communication object. Adding or deleting first writes a new array back to the object. The
 * observable collection is then cleared and rebuilt from that array, so bindings see a fresh set
 * of view models after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralneDor.Interfaces;
using ralneDor.vellaTorKNXConfig;

namespace ralneDor.Translation.ViewModels
{
	public class ComObjectTranslationList : ITranslationViewModelCollecttion
	{
		private readonly co _comObject;
		private LanguagesProvider _languagesProvider = new LanguagesProvider();

		public ComObjectTranslationList(co comObject)
		{
			TranslationCollection = new ObservableCollection<ITranslationViewModel>();
			_comObject = comObject;

			InitComObjTranslationCollection();
		}

		public ObservableCollection<ITranslationViewModel> TranslationCollection { get; set; }

		private void InitComObjTranslationCollection()
		{
			ClearTranslations();

			if (_comObject.cotranslation != null)
			{
				foreach (var translation in _comObject.cotranslation)
					TranslationCollection.Add(new ComObjTranslationViewModel(translation));
			}
		}

		public void AddTranslation()
		{
			var trans = new cotranslation();

			var viewModelTrans = new ComObjTranslationViewModel(trans);
			// The new entry defaults to the operating system's UI culture and to the object's
			// current function and name.
			viewModelTrans.Language = _languagesProvider.GetActiveLanguage();
			viewModelTrans.ObjectFunction = _comObject.objectfunction;
			viewModelTrans.ObjectName = _comObject.objectname;

			var coTranslation = _comObject.cotranslation;
			int arrayLength = GetTranslationArrayLength();
			// Array.Resize copies into an array one longer, or creates a one-element array when
			// cotranslation is null; e.g. 2 entries give length 3, with trans stored in slot 2.
			Array.Resize(ref coTranslation, arrayLength + 1);
			coTranslation[coTranslation.Length - 1] = trans;
			_comObject.cotranslation = coTranslation;

			InitComObjTranslationCollection();
		}

		private int GetTranslationArrayLength()
		{
			int length = 0;

			if (_comObject.cotranslation != null)
				length = _comObject.cotranslation.Length;

			return length;
		}

		public void DeleteTranslation(ITranslationViewModel viewModel)
		{
			var comObjTranslationViewModel = viewModel as ComObjTranslationViewModel;
			if (comObjTranslationViewModel != null)
			{
				var cotranslationList = new List<cotranslation>(_comObject.cotranslation);
				var translation = cotranslationList.FirstOrDefault(tr => tr.lang == comObjTranslationViewModel.Language &&
				                                                         tr.objectfunction ==
				                                                         comObjTranslationViewModel.ObjectFunction &&
				                                                         tr.objectname == comObjTranslationViewModel.ObjectName);

				// Only the first entry matching language, function and name is removed; when
				// nothing matches, translation is null and Remove leaves the list as it was.
				cotranslationList.Remove(translation);
				_comObject.cotranslation = cotranslationList.ToArray();

				InitComObjTranslationCollection();
			}
		}

		private void ClearTranslations()
		{
			// Clearing before each rebuild stops entries from piling up across adds and deletes.
			if (TranslationCollection != null && TranslationCollection.Any())
				TranslationCollection.Clear();
		}
	}
}
