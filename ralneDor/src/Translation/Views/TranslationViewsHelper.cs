/*
 * Holds the close and delete logic that the translation windows share, working on any
 * ITranslationViewModelCollecttion. OnWindowClosing asks LanguagesProvider whether a language
 * appears twice and lets the user keep the window open. DeleteTranslation removes the grid's
 * selected row from the collection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralneDor.Interfaces;
using ralneDor.vellaTorKNXConfig;

namespace ralneDor.Translation.Views
{
    /// <summary>
    /// Holds no state, so the views create a fresh instance for each event.
    /// </summary>
    public class TranslationViewsHelper
    {
        #region methods
        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="translationViewModelCollecttion">Translationviewmodelcollection</param>
        /// <param name="e">Event args</param>
        public void OnWindowClosing(ITranslationViewModelCollecttion translationViewModelCollecttion, CancelEventArgs e)
        {
            LanguagesProvider languagesProvider = new LanguagesProvider();
            // Without a duplicate, the window closes with no prompt.
            if (languagesProvider.IsLanguageDuplicated(translationViewModelCollecttion.TranslationCollection))
            {
                if (MessageBox.Show("Language is duplicated! Do you want to proceed closing the window?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    // Cancelling keeps the window open so the duplicate can be corrected;
                    // answering Yes lets it close anyway.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Deletes translation from grid
        /// </summary>
        /// <param name="gridTranslations">Datagrid</param>
        /// <param name="translationViewModelCollecttion">Translationviewmodelcollection</param>
        public void DeleteTranslation(DataGrid gridTranslations, ITranslationViewModelCollecttion translationViewModelCollecttion)
        {
            try
            {
                // The as-cast gives null when nothing is selected or the selected item is of
                // another type, and then nothing is deleted.
                var selectedTranslation = gridTranslations.SelectedItem as ITranslationViewModel;
                if (selectedTranslation != null)
                {
                    translationViewModelCollecttion.DeleteTranslation(selectedTranslation);
                }
            }
            catch (Exception exception)
            {
                // The new exception carries the inner message as text but not the inner exception
                // object.
                throw new Exception("Could not delete the translation!" + Environment.NewLine + exception.Message);
            }
        }
        #endregion
    }
}
