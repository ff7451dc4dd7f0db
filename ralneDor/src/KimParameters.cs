/*
 * Edits the IP, number and text parameter lists of the current adapter configuration through a
 * window with a type selector, a count selector and a grid. Choosing a type loads that type's
 * stored visible count into the count selector. Changing the count stores it back and reruns the
 * type handler, which pads or trims that type's array to the count and rebinds the grid. Every
 * grid rebuild also writes the resized array back to adapterconfig.Current, so the configuration
 * and the grid stay in step. Deleting removes the selected item and lowers the count by one, and
 * translating opens a modal dialog for the selected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ralneDor.Interfaces;
using ralneDor.vellaTorKNXConfig;
using ralneDor.Translation.Views;

namespace ralneDor
{
    public partial class KimParameters
    {
        /// <summary>
        /// Positions match cases 0, 1 and 2 of both selection handlers, which is how the chosen
        /// type is identified.
        /// </summary>
        private readonly string[] _parameterTypeList = new[] { "IP parameter", "Number parameter", "Text parameter" };
        /// <summary>
        /// Each value equals its own index, so the count combo's SelectedIndex is used directly as
        /// the number of parameters, from none up to ten.
        /// </summary>
        private readonly int[] _parameterCountList = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

        public KimParameters()
        {
            InitializeComponent();

            _parameterCount.ItemsSource = _parameterCountList;
            _parameterTypes.ItemsSource = _parameterTypeList;

            // Moving the index from -1 to 0 raises _parameterTypes_SelectionChanged, which loads
            // the stored IP count into the count combo and fills the grid with IP parameters; the
            // sources above must be set first for that to work.
            _parameterTypes.SelectedIndex = 0;
            // Runs after the type selection, so a count already taken from
            // VisibleIpAddressParameters may be overwritten with 10 when the IP list holds more
            // than ten entries.
            ReduceAllParametersToTen();
        }

        /// <summary>
        /// Removes the item from the array of its own type, writes the shortened array back and
        /// rebinds the grid to it.
        /// </summary>
        public void DeleteParameter(IParameter parameter)
        {
            if (adapterconfig.Current != null)
            {
                if (parameter is ipparam)
                {
                    var list = adapterconfig.Current.parameterlist.ipparameters.ToList();
                    // Remove drops only the first matching entry and leaves the list unchanged
                    // when the item is not found.
                    list.Remove(parameter as ipparam);

                    adapterconfig.Current.parameterlist.ipparameters = list.ToArray();
                    _gridParameterNames.ItemsSource = list;
                }

                if (parameter is numberparam)
                {
                    var list = adapterconfig.Current.parameterlist.numberparameters.ToList();
                    list.Remove(parameter as numberparam);

                    adapterconfig.Current.parameterlist.numberparameters = list.ToArray();
                    _gridParameterNames.ItemsSource = list;
                }

                if (parameter is textparam)
                {
                    var list = adapterconfig.Current.parameterlist.textparameters.ToList();
                    list.Remove(parameter as textparam);

                    adapterconfig.Current.parameterlist.textparameters = list.ToArray();
                    _gridParameterNames.ItemsSource = list;
                }

                // Lowering the count raises the count handler, which stores the new visible count
                // and rebuilds the grid from the shortened array; e.g. deleting one of 4 shown IP
                // parameters leaves 3 entries and index 3, so nothing is padded or trimmed.
                _parameterCount.SelectedIndex = _parameterCount.SelectedIndex - 1;
            }
        }

        #region Start / Reduce to Ten

        /// <summary>
        /// Caps each of the three lists at ten entries, the highest count the combo offers.
        /// </summary>
        private void ReduceAllParametersToTen()
        {
            var ipparameters = adapterconfig.Current.parameterlist.ipparameters;
            if (ipparameters != null && ipparameters.Count() > 10)
            {
                // Index 10 means a count of 10. Setting it fires _parameterCount_SelectionChanged,
                // which stores 10 as the visible count of the selected type, IP at startup.
                _parameterCount.SelectedIndex = 10;
                // No event is raised when the index was already 10, so this call does the trimming
                // in that case; otherwise the handler has already trimmed the list and this
                // repeats the same result.
                SetIpParamToGrid();
            }

            // The count combo and the grid belong to the IP type, so the other lists are cut and
            // their visible counts set here.
            var numberparameters = adapterconfig.Current.parameterlist.numberparameters;
            if (numberparameters != null && numberparameters.Count() > 10)
            {
                adapterconfig.Current.parameterlist.VisibleNumberParameters = "10";
                // Take(10) keeps the first ten entries and drops the rest.
                adapterconfig.Current.parameterlist.numberparameters = numberparameters.Take(10).ToArray();
            }

            var textparameters = adapterconfig.Current.parameterlist.textparameters;
            if (textparameters != null && textparameters.Count() > 10)
            {
                adapterconfig.Current.parameterlist.VisibleTextParameters = "10";
                adapterconfig.Current.parameterlist.textparameters = textparameters.Take(10).ToArray();
            }
        }

        #endregion

        #region Styletrigger

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 and throws FormatException on text that is
        /// not a number. When the index actually changes, the count handler fires and rebuilds the
        /// grid itself.
        /// </summary>
        private void SetParameterSelectionIndex(string visibleParameter)
        {
            _parameterCount.SelectedIndex = Convert.ToInt32(visibleParameter);
        }
        #endregion

        #region ParameterGrid

        /// <summary>
        /// Also called directly, with null arguments, by the count handler. Setting the count index
        /// here can raise that handler, which calls back into this method; on the nested call the
        /// index already holds the stored value, so no further event fires and the recursion ends.
        /// </summary>
        private void _parameterTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (_parameterTypes.SelectedIndex)
            {
                case 0:
                    SetParameterSelectionIndex(adapterconfig.Current.parameterlist.VisibleIpAddressParameters);

                    // A negative index means no count is selected, so the grid is left as it is.
                    if (_parameterCount.SelectedIndex >= 0)
                        SetIpParamToGrid();
                    break;
                case 1:
                    SetParameterSelectionIndex(adapterconfig.Current.parameterlist.VisibleNumberParameters);

                    if (_parameterCount.SelectedIndex >= 0)
                        SetNumberParamToGrid();
                    break;
                case 2:
                    SetParameterSelectionIndex(adapterconfig.Current.parameterlist.VisibleTextParameters);

                    if (_parameterCount.SelectedIndex >= 0)
                        SetTextParamToGrid();
                    break;
            }
        }

        /// <summary>
        /// Focuses and selects an editable cell, or its row when the grid selects whole rows,
        /// before the grid handles the press, so the click lands on a focused, selected cell. Cells
        /// that are read-only or already editing are left alone.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                var dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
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
        }

        /// <summary>
        /// Checks the element itself first, then climbs the visual tree; returns null when nothing
        /// matches or the walk reaches a parent that is not a UIElement.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            for (UIElement parent = element; parent != null; parent = VisualTreeHelper.GetParent(parent) as UIElement)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
            }

            return null;
        }

        private void SetIpParamToGrid()
        {
            var paramList = new List<ipparam>();
            if (adapterconfig.Current.parameterlist.ipparameters != null)
                paramList.AddRange(adapterconfig.Current.parameterlist.ipparameters);

            while (paramList.Count > _parameterCount.SelectedIndex)
            {
                paramList.RemoveAt(paramList.Count - 1);
            }
            while (paramList.Count < _parameterCount.SelectedIndex)
            {
                paramList.Add(new ipparam() { number = paramList.Count.ToString(), @default = "0.0.0.0" });
            }

            _gridParameterNames.ItemsSource = paramList;
            adapterconfig.Current.parameterlist.ipparameters = paramList.ToArray();
        }

        /// <summary>
        /// Same resizing as for IP parameters, with "0" as the default for new entries; trimming
        /// drops the last entries, so shrinking from 5 to 3 loses the fourth and fifth.
        /// </summary>
        private void SetNumberParamToGrid()
        {
            var paramList = new List<numberparam>();
            if (adapterconfig.Current.parameterlist.numberparameters != null)
                paramList.AddRange(adapterconfig.Current.parameterlist.numberparameters);

            while (paramList.Count > _parameterCount.SelectedIndex)
            {
                paramList.RemoveAt(paramList.Count - 1);
            }

            while (paramList.Count < _parameterCount.SelectedIndex)
            {
                paramList.Add(new numberparam() { number = paramList.Count.ToString(), @default = "0" });
            }

            _gridParameterNames.ItemsSource = paramList;
            adapterconfig.Current.parameterlist.numberparameters = paramList.ToArray();
        }

        /// <summary>
        /// Same resizing as for IP parameters, with an empty default for new entries.
        /// </summary>
        private void SetTextParamToGrid()
        {
            var paramList = new List<textparam>();
            if (adapterconfig.Current.parameterlist.textparameters != null)
                paramList.AddRange(adapterconfig.Current.parameterlist.textparameters);

            while (paramList.Count > _parameterCount.SelectedIndex)
            {
                paramList.RemoveAt(paramList.Count - 1);
            }
            while (paramList.Count < _parameterCount.SelectedIndex)
            {
                paramList.Add(new textparam() { number = paramList.Count.ToString(), @default = "" });

            }
            _gridParameterNames.ItemsSource = paramList;
            adapterconfig.Current.parameterlist.textparameters = paramList.ToArray();
        }

        #endregion

        #region ParameterCount

        /// <summary>
        /// Stores the new count as a string under the selected type, then reruns the type handler
        /// so the grid and the stored array are resized to match.
        /// </summary>
        private void _parameterCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (_parameterTypes.SelectedIndex)
            {
                case 0:
                    adapterconfig.Current.parameterlist.VisibleIpAddressParameters = _parameterCount.SelectedIndex.ToString();
                    break;
                case 1:
                    adapterconfig.Current.parameterlist.VisibleNumberParameters = _parameterCount.SelectedIndex.ToString();
                    break;
                case 2:
                    adapterconfig.Current.parameterlist.VisibleTextParameters = _parameterCount.SelectedIndex.ToString();
                    break;
            }

            // Null arguments are enough because the handler reads only the two combo boxes.
            _parameterTypes_SelectionChanged(null, null);
        }
        #endregion

        #region DialogButton

        private void _buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void _buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected or the selection does not implement
            // IParameter.
            var parameter = _gridParameterNames.SelectedItem as IParameter;

            if (parameter != null)
            {
                DeleteParameter(parameter);
            }
        }

        private void _buttonTranslate_Click(object sender, RoutedEventArgs e)
        {
            var parameter = _gridParameterNames.SelectedItem as IParameter;

            if (parameter != null)
            {
                // ShowDialog blocks until the translation window closes; owning it by this window
                // lets it open centered over this one.
                new ParameterTranslation(parameter)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                }.ShowDialog();
            }
        }
        #endregion

    }
}
