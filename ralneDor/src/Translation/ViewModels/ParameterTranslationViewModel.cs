/*
 * Wraps an IParameterTranslation so a view can bind to its language and description, with setters
 * writing straight through to the wrapped object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ralneDor.Interfaces;

namespace ralneDor.Translation.ViewModels
{
    public class ParameterTranslationViewModel : ITranslationViewModel, INotifyPropertyChanged
    {
        private readonly IParameterTranslation _parameterTranslation;

        public ParameterTranslationViewModel(IParameterTranslation parameterTranslation)
        {
            _parameterTranslation = parameterTranslation;
        }

        public string Language
        {
            get { return _parameterTranslation.lang; }
            set
            {
                _parameterTranslation.lang = value;
                // Language is the only property that raises PropertyChanged, so Description edits
                // made in code won't refresh bound views.
                OnPropertyChanged("Language");
            }
        }

        public string Description
        {
            get { return _parameterTranslation.description; }
            set { _parameterTranslation.description = value; }
        }

        public List<string> Languages
        {
            // Each read builds a new LanguagesProvider, so nothing is cached here.
            get { return new LanguagesProvider().Languages; }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call can't cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
