/*
 * Code-behind for the import rules tab that turns text typed into the From and To boxes into list
 * entries. Any non-empty text is added as an EAMailModel to a copy of the matching view model
 * list, and the copy is assigned back. The box is then cleared, and focus moves back two steps on
 * the UI thread, with the caret placed at the end of the text box that ends up focused.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.EmailArchive.ConfigUtility.Dialogs.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for EAProfileTabImportRules.xaml
    /// </summary>
    public partial class EAProfileTabImportRules : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EAProfileTabImportRules()
        {
            InitializeComponent();

            if (Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                this.FlowDirection = System.Windows.FlowDirection.RightToLeft;
            }
        }

        private void FromTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var fromTxtBox = sender as TextBox;

            if (fromTxtBox == null || e.Handled)
                return;

            // Clearing the box further down raises TextChanged again with empty text, and this
            // early return ends that second call.
            if (string.IsNullOrEmpty(fromTxtBox.Text))
            {
                return;
            }
            var dataContext = (this.DataContext as TabImportRulesViewModel);
            // The list is copied into a new collection and assigned back, not edited in place, so
            // the view model's setter receives a new instance.
            var currentFromList = new ObservableCollection<EAMailModel>(dataContext.FromContentList);
            if (currentFromList == null)
                currentFromList = new ObservableCollection<EAMailModel>();
            currentFromList.Add(new EAMailModel() { Value = fromTxtBox.Text });
            dataContext.FromContentList = currentFromList;
            e.Handled = true;
            fromTxtBox.Clear();
            this.fromContentListBox.UpdateLayout();
            // UpdateLayout has already laid out the new entry at this point; MoveFocus is started
            // on a pool thread and marshals its work back to the UI thread itself.
            Task.Run(() => MoveFocus(2));
        }

        private void ToTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var toTxtBox = sender as TextBox;

            if (toTxtBox == null || e.Handled)
                return;

            if (string.IsNullOrEmpty(toTxtBox.Text))
            {
                return;
            }

            var dataContext = (this.DataContext as TabImportRulesViewModel);
            var currentToList = new ObservableCollection<EAMailModel>(dataContext.ToContentList);
            if (currentToList == null)
                currentToList = new ObservableCollection<EAMailModel>();
            currentToList.Add(new EAMailModel() { Value = toTxtBox.Text });
            dataContext.ToContentList = currentToList;
            e.Handled = true;
            toTxtBox.Clear();
            this.toContentListBox.UpdateLayout();
            Task.Run(() => MoveFocus(2));
        }

        private void MoveFocus(int n)
        {
            // Focus and keyboard state belong to the UI thread, so the work is marshalled there;
            // Invoke blocks the pool thread until it is done.
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Each pass moves focus one step backward from whatever element holds it, so with
                // n = 2 focus goes back two stops; a pass does nothing if no element has focus.
                for (int i = 0; i < n; i++)
                {
                    var tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
                    var elementWithFocus = Keyboard.FocusedElement as UIElement;
                    if (elementWithFocus != null)
                    {
                        elementWithFocus.MoveFocus(tRequest);
                    }
                }

                var txtBox = Keyboard.FocusedElement as TextBox;
                if (txtBox != null)
                {
                    txtBox.CaretIndex = txtBox.Text.Length;
                }
            }));
        }
    }
}
