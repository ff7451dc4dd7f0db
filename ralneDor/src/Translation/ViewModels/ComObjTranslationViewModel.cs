/*
 * Exposes one cotranslation's language, object name and object function as bindable properties,
 * with a list of selectable languages; each setter raises PropertyChanged under its own property
 * name after writing, so bindings reread the stored value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ralneDor.Interfaces;
using ralneDor.vellaTorKNXConfig;

namespace ralneDor.Translation.ViewModels
{
	/// <summary>
	/// Binds one cotranslation; setters write straight through to the underlying object.
	/// </summary>
	public class ComObjTranslationViewModel : INotifyPropertyChanged, ITranslationViewModel
	{
		private readonly cotranslation _cotranslation;

		public ComObjTranslationViewModel(cotranslation cotranslation)
		{
			// There is no null check, so a null argument fails only at the first property access.
			_cotranslation = cotranslation;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Language
		{
			get { return _cotranslation.lang; }
			set
			{
				_cotranslation.lang = value;
				OnPropertyChanged("Language");
			}
		}

		public string ObjectName
		{
			get { return _cotranslation.objectname; }
			set
			{
				_cotranslation.objectname = value;
				OnPropertyChanged("ObjectName");
			}
		}

		public string ObjectFunction
		{
			get { return _cotranslation.objectfunction; }
			set
			{
				_cotranslation.objectfunction = value;
				OnPropertyChanged("ObjectFunction");
			}
		}

		public List<string> Languages
		{
			get
			{
				// A new provider each time returns a new list with the same fixed languages.
				return new LanguagesProvider().Languages;
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means a handler removed between the check and the call
			// cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
