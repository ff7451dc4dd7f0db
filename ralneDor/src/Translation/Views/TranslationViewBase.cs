using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ralneDor.Translation.Views
{
    /// <summary>
    /// Base window for both translation editors. Escape closes any derived window, and the cell
    /// mouse-down handler below is attached to each grid through its cell style.
    /// </summary>
    public class TranslationViewBase : Window
    {
        #region constructot
        /// <summary>
        /// constructor
        /// </summary>
        public TranslationViewBase()
        {
            // Preview events tunnel from the window down, so Escape closes the window even while a
            // grid cell is being edited.
            PreviewKeyDown += HandleEsc;
        }
        #endregion

        #region methods
        /// <summary>
        /// Event handler for DataGridCell preview mouse down
        /// <para>This is needed because we want that DataGrid row seletion isEditmode is off!</para>
        /// <see cref="http://stackoverflow.com/questions/54320730/wpf-datagrid-keeps-opening-cell-editing-when-clicked-for-focus"/>
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        public void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            // Cells already editing or read-only keep default mouse handling.
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
            {
                return;
            }
            // Focusing and selecting by hand makes a first click select the cell or row.
            if (!cell.IsFocused)
            {
                cell.Focus();
            }
            var dataGrid = FindVisualParent<DataGrid>(cell);
            if (dataGrid != null)
            {
                // With FullRow selection, selecting a single cell has no effect, so the containing
                // row is selected instead.
                if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                    {
                        cell.IsSelected = true;
                    }
                }
                else
                {
                    var row = FindVisualParent<DataGridRow>(cell);
                    if (row != null && !row.IsSelected)
                    {
                        row.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// search paent object of a given type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <returns></returns>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            // The search starts with the element itself, so it returns the element if it is
            // already a T. It ends with null at the root, or at a parent that is not a UIElement.
            UIElement parent = element;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        /// <summary>
        /// Handles click events on button close
        /// </summary>
        /// <param name="sender">Object where the event occurs</param>
        /// <param name="e">Event data</param>
        public void _buttonCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// handles esc event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        public void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
        #endregion
    }
}
