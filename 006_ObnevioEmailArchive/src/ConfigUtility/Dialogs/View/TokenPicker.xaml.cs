/*
 * Provides a button that opens a context menu of insertable tokens and writes the chosen token's
 * ValueName into the TextBox held in the control's Tag. The name goes in at the caret or, for date
 * and time field types, replaces the whole content. TokenTextBox is a TextBox whose Backspace and
 * Delete keys remove a %( ... ) token as one unit when the deletion starts on its closing
 * parenthesis. The picker's AutomationHelpText is copied onto the menu button.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    public partial class TokenPicker : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TokensProperty = DependencyProperty.Register("Tokens", typeof(ICollection<EATokenItem>), typeof(TokenPicker));
        /// <summary>
        /// Stored as an int holding a FieldType value; it defaults to String, which makes menu
        /// picks insert at the caret.
        /// </summary>
        public static readonly DependencyProperty LfFieldTypeProperty = DependencyProperty.Register("LfFieldType", typeof(int), typeof(TokenPicker), new PropertyMetadata((int)FieldType.String));
        public static readonly DependencyProperty AutomationHelpTextProperty = DependencyProperty.Register("AutomationHelpText", typeof(string), typeof(TokenPicker), new PropertyMetadata(OnAutomationHelpTextPropertyChanged));

        public TokenPicker()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICollection<EATokenItem> Tokens
        {
            get { return (ICollection<EATokenItem>)GetValue(TokensProperty); }
            set { SetValue(TokensProperty, value); }
        }

        public int LfFieldType
        {
            get { return (int)GetValue(LfFieldTypeProperty); }
            set { SetValue(LfFieldTypeProperty, value); }
        }

        public string AutomationHelpText
        {
            get { return (string)GetValue(AutomationHelpTextProperty); }
            set { SetValue(AutomationHelpTextProperty, value); }
        }

        /// <summary>
        /// Mirrors the help text onto the inner button so the value set on the picker is exposed on
        /// that button.
        /// </summary>
        private static void OnAutomationHelpTextPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as TokenPicker).btnOpenMenu.SetValue(AutomationProperties.HelpTextProperty, e.NewValue);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The items source is reassigned on every click, so the menu shows whatever Tokens
            // holds at that moment.
            contextMenu.ItemsSource = Tokens;
            contextMenu.PlacementTarget = button;
            contextMenu.Placement = PlacementMode.Right;
            contextMenu.IsOpen = true;
        }

        private void Button_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release handled stops it from travelling further up the
            // element tree.
            e.Handled = true;
        }

        private void contextMenu_ItemClick(object sender, RoutedEventArgs e)
        {
            // The target TextBox is supplied through Tag; with no TextBox there, menu clicks do
            // nothing.
            var textBox = Tag as TextBox;
            if (textBox == null)
            {
                return;
            }

            var menuItem = sender as MenuItem;
            // Checkable items and items without an EATokenItem parameter are skipped, so only
            // plain token entries insert text.
            if (menuItem == null || menuItem.IsCheckable)
            {
                return;
            }

            var token = menuItem.CommandParameter as EATokenItem;
            if (token == null)
            {
                return;
            }

            var tokenText = token.ValueName;
            textBox.Focus();

            if (!string.IsNullOrEmpty(tokenText))
            {
                // Date and time editors receive the token as their full text, replacing whatever
                // was typed there.
                if (LfFieldType == (int)FieldType.DateTime || LfFieldType == (int)FieldType.Date || LfFieldType == (int)FieldType.Time)
                {
                    // set content for date or time editor directly
                    textBox.Text = tokenText;
                    return;
                }
                // Example: with text "ab", caret 1 and token "%(X)", the result is "a%(X)b" with
                // the caret at 5, just after the inserted token.
                var index = textBox.CaretIndex;
                textBox.Text = textBox.Text.Insert(index, tokenText);
                textBox.CaretIndex = index + tokenText.Length;
            }
        }

        private void OnSubmenuOpening(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            if (menuItem.CommandParameter is EATokenItem token)
            {
                var children = token.Children;
            }
        }
    }

    internal class TokenTextBox : TextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!e.Handled)
            {
                // Backspace removes the selection or the character before the caret; Delete
                // removes the selection or the character after it. The event is marked handled
                // even when nothing is removed, so the base TextBox never performs its own
                // deletion for these keys.
                if (e.Key == Key.Back)
                {
                    if (SelectionLength > 0)
                    {
                        DeleteSection(SelectionStart, SelectionLength);
                    }
                    else if (SelectionStart > 0)
                    {
                        DeleteSection(SelectionStart - 1, 1);
                    }
                    e.Handled = true;
                }
                else if (e.Key == Key.Delete)
                {
                    if (SelectionLength > 0)
                    {
                        DeleteSection(SelectionStart, SelectionLength);
                    }
                    else if (SelectionStart < Text.Length)
                    {
                        DeleteSection(SelectionStart, 1);
                    }
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Widens the range first, removes it if anything is left, then collapses the caret to
        /// where the removed text began.
        /// </summary>
        private void DeleteSection(int deleteStart, int deleteLength)
        {
            ValidateSection(ref deleteStart, ref deleteLength);
            if (deleteLength > 0)
            {
                Text = Text.Remove(deleteStart, deleteLength);
                SelectionStart = deleteStart;
                SelectionLength = 0;
            }
        }

        private void ValidateSection(ref int sectionStart, ref int sectionLength)
        {
            // True only when the character at sectionStart is ')', because IndexOf returns the
            // first ')' at or after that position. Ranges starting anywhere else, including at the
            // end of the text, are left unchanged.
            if (sectionStart == Text.IndexOf(')', sectionStart))
            {
                if (sectionLength > 0)
                {
                    // Check for variables within the sections and adjust them to include all chucks of text that are enclosed within variable marks
                    int startIndex = 0;
                    int endIndex = 0;

                    // Track new range for replacable values
                    int newStart = sectionStart;
                    int newEnd = sectionStart + sectionLength;
                    // Walks each %( ... ) pair from left to right; each pair spans startIndex up
                    // to endIndex, which is one past its ')'. A pair that starts inside the range,
                    // ends inside it or contains it widens the range to cover both, and later
                    // pairs are tested against the widened range. Example: in "ab%(X)c", Backspace
                    // after ')' gives start 5, length 1; the pair covers 2 to 6 and ends inside
                    // the range, so the range becomes start 2, length 4 and the text becomes
                    // "abc".
                    while (endIndex < Text.Length && (startIndex = Text.IndexOf("%(", endIndex)) >= 0)
                    {
                        // An opening with no ')' after it ends the scan, so an unterminated
                        // opening never widens the range.
                        if ((startIndex + 1) >= Text.Length || (endIndex = Text.IndexOf(')', startIndex + 1)) == -1)
                        {
                            break;
                        }

                        // Locate beginning of delimeter sequence AFTER the parentheses marker                   
                        endIndex++;

                        // Check to see if the start, end, or entire section is encapulating a replacable string
                        // section: |_####%(_###__)##___|
                        // ex 1        start     replacable    end: 
                        // ex 2                     start     replacable      end
                        // ex 3               start         replacable           end
                        if ((newStart <= startIndex && startIndex < newEnd) ||
                            (newStart < endIndex && endIndex <= newEnd) ||
                            (startIndex <= newStart && newEnd <= endIndex))
                        {
                            newStart = Math.Min(startIndex, newStart);
                            newEnd = Math.Max(endIndex, newEnd);
                        }
                    }
                    sectionStart = newStart;
                    sectionLength = newEnd - newStart;
                }
                else
                {
                    // Section length is zero, but we origin can be inside an replacable token

                    // Check for variables and adjust if the origin is within a token
                    // section: |####%(_###|__)##___  
                    int startIndex = 0;
                    int endIndex = 0;
                    // With an empty range, a start strictly inside a pair moves to the pair's
                    // opening '%'; the length stays zero, so DeleteSection removes nothing.
                    while (endIndex < Text.Length && (startIndex = this.Text.IndexOf("%(", endIndex)) >= 0)
                    {
                        if ((startIndex + 1) >= Text.Length || (endIndex = Text.IndexOf(')', startIndex + 1)) == -1)
                        {
                            break;
                        }
                        endIndex++;

                        if (startIndex < sectionStart && sectionStart < endIndex)
                        {
                            sectionStart = startIndex;
                            return;
                        }
                    }
                }
            }
        }
    }
}
