using ralneDor.Interfaces;
using ralneDor.Translation.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ralneDor.Translation.Views
{
    /// <summary>
    /// Interaction logic for ParameterTranslation.xaml
    /// </summary>
    public partial class ParameterTranslation
    {
        #region fields
        /// <summary>
        /// Provides translation data to this view
        /// </summary>
        private ParameterTranslationList _parameterTranslationList;
        #endregion

        #region constructor
        /// <summary>
        /// Valueview constructor
        /// </summary>
        /// <param name="parameter"></param>
        public ParameterTranslation(IParameter parameter)
        {
            InitializeComponent();

            // init translation viewmodel
            _parameterTranslationList = new ParameterTranslationList(parameter);
            // The DataContext serves the XAML bindings, while the grid rows come directly from the
            // translation collection.
            DataContext = _parameterTranslationList;
            _gridTranslations.ItemsSource = _parameterTranslationList.TranslationCollection;
            // The handler runs in the tunnelling phase on the whole window, so Delete removes the
            // selected row wherever focus is, unless a grid row is being edited.
            PreviewKeyDown += HandleDel;
            // The close can be cancelled when the duplicate-language warning is answered No.
            Closing += OnWindowClosing;
        }
        #endregion

        #region methods
        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            TranslationViewsHelper translationViewsHelper = new TranslationViewsHelper();
            translationViewsHelper.OnWindowClosing(_parameterTranslationList, e);
        }

        /// <summary>
        /// Adds translation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _buttonAddClick(object sender, RoutedEventArgs e)
        {
            // Unlike the com object window, exceptions from adding propagate unwrapped.
            _parameterTranslationList.AddTranslation();
        }

        /// <summary>
        /// Deletes translation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _buttonDeleteClick(object sender, RoutedEventArgs e)
        {
            DeleteTranslation();
        }

        /// <summary>
        /// deletes translation from grid
        /// </summary>
        private void DeleteTranslation()
        {
            IEditableCollectionView collectionView = _gridTranslations.Items;
            // While a row is in edit mode, Delete must act on the cell text rather than remove the
            // row.
            if (collectionView.IsEditingItem)
            {
                return;
            }
            TranslationViewsHelper translationViewsHelper = new TranslationViewsHelper();
            translationViewsHelper.DeleteTranslation(_gridTranslations, _parameterTranslationList);
        }

        /// <summary>
        /// handles events for deletition key
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void HandleDel(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DeleteTranslation();
            }
        }
        #endregion
    }
}
