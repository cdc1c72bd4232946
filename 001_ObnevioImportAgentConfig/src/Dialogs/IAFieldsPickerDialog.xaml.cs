/*
 * Code-behind for a WPF dialog where the user ticks fields in a list view bound to an
 * IAFieldsPickerViewModel. A mouse-down or Space on a row flips that field's IsSelected, and a
 * checkbox click selects its row; both then call UpdateModelSelection so the header select-all
 * state follows the rows. The header checkbox selects or clears every field through the view
 * model. Clicking or pressing Space on a column header sorts the list by FieldName or FieldType,
 * and repeat clicks flip the direction.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.Dialogs.ViewModel;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Config.Model;

namespace Obnevio.ImportAgent.Config.Dialogs
{
    /// <summary>
    /// Interaction logic for IAFieldsPickerDialog.xaml
    /// </summary>
    public partial class IAFieldsPickerDialog : Window
    {
        #region properties
        internal IAFieldsPickerViewModel Model => this._viewModel;

        #endregion properties
        #region constructor
        public IAFieldsPickerDialog(IAFieldsPickerViewModel model)
        {
            this.InitializeComponent();
            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            _viewModel = model;
            // Setting DataContext makes every XAML binding resolve against the view model.
            base.DataContext = model;
            _lastHeaderClicked = null;
            // With no header clicked yet, the first header click always sorts ascending.
            _lastDirection = ListSortDirection.Ascending;

            //used for gridview column resize, set to minimum when drag to less than the minimum
            fieldListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }
        #endregion

        /// <summary>
        /// The handler is attached with handledEventsToo set to true, so it still runs after the
        /// column header has handled the drag. It checks the width after each delta: dragging a
        /// column down to 12 snaps Width back to 30, and wider columns are left alone.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            GridViewColumnHeader header = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
            if (header != null && header.Column != null)
            {
                if (header.Column.ActualWidth < MIN_WIDTH)
                {
                    header.Column.Width = MIN_WIDTH;
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Points the list view's selection at the checkbox's bound item, so the ticked row also
        /// becomes the selected row, then recomputes the select-all state.
        /// </summary>
        private void Checkbox_Click(object sender, RoutedEventArgs e)
        {
            DeceptiveCheckBox checkBox = sender as DeceptiveCheckBox;
            if (checkBox != null)
            {
                object item = checkBox.DataContext;

                // update the selected items.
                fieldListView.SelectedItem = item;
                UpdateModelSelection();
            }
        }

        #region event handlers

        /// <summary>
        /// With IsClearAll true, UpdateAllFieldsSelection ticks every field when IsSelectAll is
        /// true and unticks every field when it is false.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Runs after the header checkbox binding has changed IsSelectAll, before the clear flag
            // was set, so the selection is applied again with the flag set.
            this.Model.IsClearAll = true;
            this.Model.UpdateAllFieldsSelection();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.fieldListView.Focus();
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            ListItemUpdateOnClick(item);
        }

        /// <summary>
        /// Shared by the mouse-down and Space key handlers; UpdateModelSelection runs even when the
        /// row's DataContext is not a field model.
        /// </summary>
        private void ListItemUpdateOnClick(ListViewItem item)
        {
            if (item != null)
            {
                //if selected item is clicked then we can't just use
                // condition on mouse down row.IsSelected != true to 
                //flip checkbox since the row is already selected.

                //have to use condition on mouse down to use data context  to flip checkbox's value 
                //regardless whether the row is selected or not.

                LFFieldSelectionModel newitem = item.DataContext as LFFieldSelectionModel;
                if (newitem != null)
                {
                    newitem.IsSelected = !newitem.IsSelected;
                }
                UpdateModelSelection();
            }

        }

        private void ListViewItem_OnListItemKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                ListViewItem listItem = sender as ListViewItem;
                ListItemUpdateOnClick(listItem);

            }
        }

        /// <summary>
        /// IsClearAll must be false before IsAllChecked runs. IsAllChecked assigns IsSelectAll, and
        /// if that flips it to false, the setter calls UpdateAllFieldsSelection, which would untick
        /// every field while IsClearAll is true. The assignments below repeat the value
        /// IsAllChecked already set, so the setter returns early.
        /// </summary>
        private void UpdateModelSelection()
        {
            //set to false whatever.
            this.Model.IsClearAll = false;

            if (this.Model.IsAllChecked())
            {
                this.Model.IsSelectAll = true;
            }
            else
            {
                this.Model.IsSelectAll = false;
            }
        }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
            GridViewColumnHeaderSortOnClick(headerClicked);
        }

        private void GridViewColumnHeader_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
                GridViewColumnHeaderSortOnClick(headerClicked);
            }
        }
        /// <summary>
        /// Headers with the Padding role fill the space to the right of the last column and are
        /// ignored. Repeated clicks on the same header alternate the direction, so FieldName
        /// clicked three times sorts ascending, descending, ascending; clicking a different header
        /// restarts at ascending.
        /// </summary>
        private void GridViewColumnHeaderSortOnClick(GridViewColumnHeader headerClicked)
        {
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {


                ListSortDirection direction;
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // Headers are matched by their localized resource text. Any other header returns
                // before the last-click state is updated, so it does not disturb the toggle.
                string header = headerClicked.Content as string;
                string sortBy = string.Empty;

                if (header == DialogResources.Col_FieldName_Header)
                {
                    // These strings are property paths on the list items, read by the
                    // SortDescription.
                    sortBy = "FieldName";
                }
                else if (header == DialogResources.Col_FieldType_Header)
                {
                    sortBy = "FieldType";
                }
                else
                {
                    return;
                }

                Sort(sortBy, direction);

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;

            }
        }
        #endregion event handlers

        /// <summary>
        /// Sorts the default view of the list's ItemsSource, which reorders the display without
        /// changing the collection itself. Clearing first leaves a single sort key.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(fieldListView.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        #region private variables
        private readonly IAFieldsPickerViewModel _viewModel;
        private GridViewColumnHeader _lastHeaderClicked;
        private ListSortDirection _lastDirection;
        /// <summary>
        /// Smallest column width, in device-independent pixels, that a drag may leave.
        /// </summary>
        private static int MIN_WIDTH = 30;
        #endregion private variables
    }

}
