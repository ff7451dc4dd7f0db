/*
 * Keeps one static adapterconfig.Current as the shared configuration and shows its COs in the grid
 * through a ComObjectList built over it. Opening a file replaces Current, so the grid is rebuilt
 * afterwards. Saving writes Current only after any pending grid edit is committed.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ralneDor.Translation.ViewModels;
using ralneDor.Translation.Views;
using ralneDor.vellaTorKNXConfig;

namespace ralneDor
{
    /// <summary>
    /// Shows the COs of the current configuration, opens and saves it and opens the translation
    /// and parameter windows.
    /// </summary>
    public partial class MainWindow
    {
        private const string FileFilter = "Adapter configuration (*.xml)|*.xml|All files (*.*)|*.*";

        public MainWindow()
        {
            InitializeComponent();

            // The editor starts with an empty configuration.
            adapterconfig.Current = new adapterconfig();
            // Current has to be set before this call, because the list is built from
            // adapterconfig.Current and would otherwise wrap null.
            ShowComObjects();
        }

        /// <summary>
        /// Builds a new list each time; after Open has replaced Current, the old list would still
        /// edit the previous configuration until this runs again.
        /// </summary>
        private void ShowComObjects()
        {
            // The list writes every added or removed CO back to the configuration's colist.
            _gridComObjects.ItemsSource = new ComObjectList(adapterconfig.Current);
        }

        private void _buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = FileFilter };
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as cancel.
            if (dialog.ShowDialog(this) == true)
            {
                // Open replaces Current only after the file has been read and deserialized. A read
                // or XML error propagates out of this handler and leaves Current and the grid as
                // they were.
                adapterconfig.Open(dialog.FileName);
                ShowComObjects();
            }
        }

        private void _buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // Commits the row still being edited, so a value typed but not yet committed reaches
            // its co before serializing. This runs even if the save dialog is then cancelled.
            _gridComObjects.CommitEdit(DataGridEditingUnit.Row, true);
            var dialog = new SaveFileDialog { Filter = FileFilter };
            if (dialog.ShowDialog(this) == true)
            {
                adapterconfig.Save(dialog.FileName);
            }
        }

        private void _buttonTranslate_Click(object sender, RoutedEventArgs e)
        {
            // A null result means no row is selected, or the selection is not a co, such as the
            // grid's new-row placeholder. In that case no window opens.
            var comObject = _gridComObjects.SelectedItem as co;

            if (comObject != null)
            {
                new ComObjectTranslation(comObject)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                }.ShowDialog();
            }
        }

        private void _buttonParameters_Click(object sender, RoutedEventArgs e)
        {
            new KimParameters
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            }.ShowDialog();
        }
    }
}
