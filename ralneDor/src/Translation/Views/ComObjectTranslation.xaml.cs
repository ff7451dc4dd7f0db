using ralneDor.Translation.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ralneDor.Translation.Views
{
    /// <summary>
    /// Interaction logic for ComObjectTranslation.xaml
    /// </summary>
    public partial class ComObjectTranslation
    {
        #region fields
        /// <summary>
        /// Provides ComObjectTranslation data to this view
        /// </summary>
        private readonly ComObjectTranslationList _comObjectTranslationList;
        #endregion

        #region constructor
        /// <summary>
        /// Valueview constructor
        /// </summary>
        /// <param name="comObjectInfo">ComObject containing the translations to be shown by this view</param>
        public ComObjectTranslation(ralneDor.vellaTorKNXConfig.co comObjectInfo)
        {
            InitializeComponent();

            // init ComObject Translations viewmodel
            _comObjectTranslationList = new ComObjectTranslationList(comObjectInfo);
            // The DataContext serves the XAML bindings, while the grid rows come directly from the
            // translation collection.
            DataContext = _comObjectTranslationList;
            _gridTranslations.ItemsSource = _comObjectTranslationList.TranslationCollection;
            // The handler runs in the tunnelling phase on the whole window, so Delete removes the
            // selected row wherever focus is, unless a grid row is being edited.
            PreviewKeyDown += HandleDel;
            // The close can be cancelled when the duplicate-language warning is answered No.
            Closing += OnWindowClosing;
        }
        #endregion

        #region methods
        /// <summary>
        /// Adds translation
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void _buttonAddClick(object sender, RoutedEventArgs e)
        {
            try
            {
                _comObjectTranslationList.AddTranslation();
            }
            catch (Exception exception)
            {
                // Only the inner message is kept; the original exception type and stack trace are
                // not carried into the new exception.
                throw new Exception("Could not add a new translation!" + Environment.NewLine + exception.Message);
            }
        }

        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // The helper holds no state, so a new instance per call is enough.
            TranslationViewsHelper translationViewsHelper = new TranslationViewsHelper();
            translationViewsHelper.OnWindowClosing(_comObjectTranslationList, e);
        }

        /// <summary>
        /// Deletes translation
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">even args</param>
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
            translationViewsHelper.DeleteTranslation(_gridTranslations, _comObjectTranslationList);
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
