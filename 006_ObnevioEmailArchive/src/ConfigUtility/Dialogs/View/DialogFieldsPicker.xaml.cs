/*
 * Code-behind for a window where the user ticks fields in a list view bound to
 * DialogFieldsPickerViewModel. A mouse press or a Space key-up on a row flips that row's
 * LFFieldSelectionModel.IsSelected. It then clears the model's IsClearAll and recomputes
 * IsSelectAll from IsAllChecked. The select-all checkbox goes the other way and only sets
 * IsClearAll to true. Column headers are held to a 30-pixel minimum width while being dragged, and
 * OK ends the dialog with a true result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for DialogFieldsPicker.xaml
    /// </summary>
    public partial class DialogFieldsPicker : Window
    {
        /// <summary>
        /// Set once in the constructor and used through Model by the selection handlers.
        /// </summary>
        private readonly DialogFieldsPickerViewModel _viewModel;

        internal DialogFieldsPickerViewModel Model
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Set a MIN_WIDTH to prevent the select box from being too small on the resize state change.
        /// </summary>
        private readonly int MIN_WIDTH = 30;

        public DialogFieldsPicker(DialogFieldsPickerViewModel model)
        {
            InitializeComponent();

            if (System.Threading.Thread.CurrentThread.CurrentUICulture.
                TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }

            _viewModel = model;
            DataContext = model;

            // The true argument (handledEventsToo) means drag deltas still reach Thumb_DragDelta
            // even after the column header's thumb marks them handled.
            fieldListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Only thumbs templated inside a GridViewColumnHeader produce a header here; any other
            // templated parent gives null, and the check below skips it.
            GridViewColumnHeader thumb = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
            if (thumb != null && thumb.Column != null
                && thumb.Column.ActualWidth < MIN_WIDTH)
            {
                // Example: dragging a column down to 12 sets Width back to 30 on that delta, so
                // each further drag step snaps it back while it is below the minimum.
                thumb.Column.Width = MIN_WIDTH;
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// On Ok button click handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focuses the list on load so that the Space toggle works without a click first.
            fieldListView.Focus();
        }

        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            this.Model.IsClearAll = true;
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem itemSender = sender as ListViewItem;
            // Hooked as a Preview handler, so the toggle happens on the press, before the item's
            // own mouse handling.
            ListItemUpdateOnClick(itemSender);
        }

        // Set the Enabled(Checked) property of selected Field model on Mouse Click and Key Press Space event
        private void ListItemUpdateOnClick(ListViewItem item)
        {
            if (item != null)
            {
                LFFieldSelectionModel fieldModel = item.DataContext as LFFieldSelectionModel;
                if (fieldModel != null)
                {
                    fieldModel.IsSelected = !fieldModel.IsSelected;
                }
                // Runs even when the row's DataContext is not a field model, so the select-all
                // state is still recomputed.
                UpdateModelSelection();
            }
        }

        private void ListViewItem_OnListItemKeyUp(object sender, KeyEventArgs e)
        {
            // Only Space toggles, and on key-up, so holding the key toggles once per release.
            if (e.Key != Key.Space)
            {
                return;
            }
            ListViewItem itemSender = sender as ListViewItem;
            ListItemUpdateOnClick(itemSender);

        }

        private void UpdateModelSelection()
        {
            // Any single-row change cancels a pending clear-all before select-all is recomputed.
            Model.IsClearAll = false;
            if (Model.IsAllChecked())
            {
                Model.IsSelectAll = true;
            }
            else
            {
                Model.IsSelectAll = false;
            }
        }
    }
}
