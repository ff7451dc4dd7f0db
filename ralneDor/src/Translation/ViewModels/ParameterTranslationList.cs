/*
 * Keeps the translation view models of one parameter in step with that parameter's translation
 * array. A parameter can be an ipparam, a numberparam or a textparam, and each kind holds its own
 * array type. Every helper tests the kinds in that order and works on the matching array. For any
 * other kind, no translation object is created and GetTranslations returns null, so the collection
 * stays empty. Adding and deleting write a new array back to the parameter and then rebuild the
 * observable collection from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ralneDor.Interfaces;
using ralneDor.vellaTorKNXConfig;

namespace ralneDor.Translation.ViewModels
{
	public class ParameterTranslationList : ITranslationViewModelCollecttion
	{
		private readonly IParameter _parameter;
		private LanguagesProvider _languagesProvider = new LanguagesProvider();

		public ParameterTranslationList(IParameter parameter)
		{
			TranslationCollection = new ObservableCollection<ITranslationViewModel>();
			_parameter = parameter;

			InitParameterTranslationCollection();
		}

		public ObservableCollection<ITranslationViewModel> TranslationCollection { get; set; }

		public void AddTranslation()
		{
			// neues parameterTranslation Objekt anlegen (abhängig von der Parameterart)
			var parameterTranslation = CreateNewTranslationObject();

			// viewModel für die Bindung anlegen
			var viewModelTrans = new ParameterTranslationViewModel(parameterTranslation);
			// The new entry defaults to the operating system's UI culture and to the parameter's
			// current description.
			viewModelTrans.Language = _languagesProvider.GetActiveLanguage();
			viewModelTrans.Description = _parameter.description;

			// The new entry is appended before the rebuild, so it appears as a fresh view model
			// built from the array.
			AddToTranslation(parameterTranslation);
			InitParameterTranslationCollection();
		}

		public void DeleteTranslation(ITranslationViewModel translationViewModel)
		{
			var parameterTranslationViewModel = translationViewModel as ParameterTranslationViewModel;
			if (parameterTranslationViewModel != null)
			{
				// The as cast above yields null for any other view model type, in which case
				// nothing is removed or rebuilt.
				RemoveFromTranslations(parameterTranslationViewModel);
				InitParameterTranslationCollection();
			}
		}

		#region AddTranslation

		private void RemoveFromTranslations(ParameterTranslationViewModel translationViewModel)
		{
			// For each kind, the first translation with the same language and description is
			// found. A filtered copy without that instance is then written back, so only one of
			// several identical entries is removed.
			if (_parameter is ipparam)
			{
				var ipParamtrans = (_parameter as ipparam).ipparamtrans;
				var translation =
					ipParamtrans.FirstOrDefault(tr => tr.lang == translationViewModel.Language &&
					                                  tr.description == translationViewModel.Description);

				ipParamtrans = ipParamtrans.Where(val => val != translation).ToArray();
				(_parameter as ipparam).ipparamtrans = ipParamtrans;
			}

			if (_parameter is numberparam)
			{
				var numParamtrans = (_parameter as numberparam).numberparamtrans;
				var translation =
					numParamtrans.FirstOrDefault(tr => tr.lang == translationViewModel.Language &&
					                                   tr.description == translationViewModel.Description);

				numParamtrans = numParamtrans.Where(val => val != translation).ToArray();
				(_parameter as numberparam).numberparamtrans = numParamtrans;
			}

			if (_parameter is textparam)
			{
				var textParamtrans = (_parameter as textparam).textparamtrans;
				var translation =
					textParamtrans.FirstOrDefault(tr => tr.lang == translationViewModel.Language &&
					                                    tr.description == translationViewModel.Description);

				textParamtrans = textParamtrans.Where(val => val != translation).ToArray();
				(_parameter as textparam).textparamtrans = textParamtrans;
			}
		}

		private void AddToTranslation(IParameterTranslation parameterTranslation)
		{
			if (_parameter is ipparam)
			{
				// A null array counts as empty, so the first translation produces a one-element
				// array; the as cast below gives null if the passed object is of another kind.
				var list = new List<ipparamtrans>();
				if ((_parameter as ipparam).ipparamtrans != null)
					list = ((_parameter as ipparam).ipparamtrans).ToList();

				list.Add(parameterTranslation as ipparamtrans);
				(_parameter as ipparam).ipparamtrans = list.ToArray();
			}

			if (_parameter is numberparam)
			{
				var list = new List<numberparamtrans>();
				if ((_parameter as numberparam).numberparamtrans != null)
					list = ((_parameter as numberparam).numberparamtrans).ToList();

				list.Add(parameterTranslation as numberparamtrans);
				(_parameter as numberparam).numberparamtrans = list.ToArray();
			}

			if (_parameter is textparam)
			{
				var list = new List<textparamtrans>();
				if ((_parameter as textparam).textparamtrans != null)
					list = ((_parameter as textparam).textparamtrans).ToList();

				list.Add(parameterTranslation as textparamtrans);
				(_parameter as textparam).textparamtrans = list.ToArray();
			}
		}

		#endregion

		private void InitParameterTranslationCollection()
		{
			// GetTranslations returns the kind's own array typed through the shared interface, so
			// every rebuild reads the array as it currently stands.
			ClearTranslations();
			var parameterTranslations = GetTranslations();

			if (parameterTranslations != null)
			{
				foreach (var translation in parameterTranslations)
					TranslationCollection.Add(new ParameterTranslationViewModel(translation));
			}
		}

		private void ClearTranslations()
		{
			if (TranslationCollection != null && TranslationCollection.Any())
				TranslationCollection.Clear();
		}

		#region Helper Methods

		/// <summary>
		/// The kinds are tested in the same order as in AddToTranslation, so the new object's type
		/// matches the array it is appended to.
		/// </summary>
		private IParameterTranslation CreateNewTranslationObject()
		{
			if (_parameter is ipparam)
				return new ipparamtrans();

			if (_parameter is numberparam)
				return new numberparamtrans();

			if (_parameter is textparam)
				return new textparamtrans();

			return null;
		}

		private IParameterTranslation[] GetTranslations()
		{
			// Array covariance lets the kind's array be returned as IParameterTranslation[]
			// without copying it.
			if (_parameter is ipparam)
				return (_parameter as ipparam).ipparamtrans;

			if (_parameter is numberparam)
				return (_parameter as numberparam).numberparamtrans;

			if (_parameter is textparam)
				return (_parameter as textparam).textparamtrans;

			return null;
		}

		#endregion
	}
}
