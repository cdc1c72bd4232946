using System;
using System.Windows.Input;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Class which treats %(...) substitution tokens as a single unit
    /// </summary>
    class TokenTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Backspace and Delete are handled entirely here, even when nothing is removed, so the
        /// base TextBox never deletes a character on its own. The base method runs last so
        /// subscribers see Handled already set.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Only operate if no other event has handled the backspace
            if (!e.Handled)
            {
                // Backspace
                if (e.Key == Key.Back)
                {
                    // If we have a selection, delete the whole thing
                    if (this.SelectionLength > 0)
                    {
                        this.DeleteSection(SelectionStart, SelectionLength);
                    }
                    // Otherwise delete a single character
                    else if (SelectionStart > 0)
                    {
                        this.DeleteSection(SelectionStart - 1, 1);
                    }

                    e.Handled = true;
                }
                // Same thing for delete, except start with the current character
                else if (e.Key == Key.Delete)
                {
                    if (this.SelectionLength > 0)
                    {
                        this.DeleteSection(SelectionStart, SelectionLength);
                    }
                    else if (this.SelectionStart < this.Text.Length)
                    {
                        this.DeleteSection(this.SelectionStart, 1);
                    }

                    e.Handled = true;
                }
            }

            // Trigger event to notify subscribers
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// After the removal, the caret sits where the deleted text began, with no selection.
        /// </summary>
        void DeleteSection(int deleteStart, int deleteLength)
        {
            // Extend the section of text we're going to delete based on any % token instances.
            this.ValidateSection(ref deleteStart, ref deleteLength);

            if (deleteLength > 0)
            {
                this.Text = this.Text.Remove(deleteStart, deleteLength);
                this.SelectionStart = deleteStart;
                this.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Widening happens only when the section begins on a ')' character; otherwise the section
        /// is deleted as given. A token runs from "%(" to the next ')', and its end index is
        /// exclusive. For example, in "a%(X)b" the token covers [1, 5).
        /// </summary>
        void ValidateSection(ref int sectionStart, ref int sectionLength)
        {
            // If we end on the end of a token, check to see if we're deleting the start of a token
            if (sectionStart == this.Text.IndexOf(')', sectionStart))
            {
                // If we have a selection, we need to "join" any tokens together when deleting over them
                if (sectionLength > 0)
                {
                    int tokenStartIndex = 0;
                    int tokenEndIndex = 0;
                    int newSectionStart = sectionStart;
                    int newSectionEnd = sectionStart + sectionLength;

                    // The section only grows, so every token it touches is absorbed in turn. For
                    // example, in "a%(X)b%(Y)" a section [4, 7) grows to [1, 10). An unclosed "%("
                    // ends the scan.
                    while (tokenEndIndex < Text.Length && (tokenStartIndex = this.Text.IndexOf("%(", tokenEndIndex)) >= 0)
                    {
                        if (tokenStartIndex + 1 >= Text.Length)
                            break;

                        if ((tokenEndIndex = this.Text.IndexOf(')', tokenStartIndex + 1)) < 0)
                            break;

                        // advance one char from the ending paren
                        ++tokenEndIndex;

                        // check for intersection bewtween our selection and a token
                        if ((tokenStartIndex >= newSectionStart && tokenStartIndex < newSectionEnd)
                            || (tokenEndIndex > newSectionStart && tokenEndIndex <= newSectionEnd)
                            || (tokenStartIndex <= newSectionStart && tokenEndIndex >= newSectionEnd))
                        {
                            // shift start to start of token
                            newSectionStart = Math.Min(tokenStartIndex, newSectionStart);
                            // shift end to end of token
                            newSectionEnd = Math.Max(tokenEndIndex, newSectionEnd);
                        }
                    }

                    sectionStart = newSectionStart;
                    sectionLength = newSectionEnd - newSectionStart;
                }
                else
                {
                    int tokenStartIndex = 0;
                    int tokenEndIndex = 0;

                    // Stops at the first token whose interior contains the section start.
                    while (tokenEndIndex < Text.Length && (tokenStartIndex = this.Text.IndexOf("%(", tokenEndIndex)) >= 0)
                    {
                        if (tokenStartIndex + 1 >= Text.Length)
                            break;

                        if ((tokenEndIndex = this.Text.IndexOf(')', tokenStartIndex + 1)) < 0)
                            break;

                        // advance one char from the ending paren
                        ++tokenEndIndex;

                        if (tokenStartIndex < sectionStart && sectionStart < tokenEndIndex)
                        {
                            // shift section left to start of token
                            sectionStart = tokenStartIndex;
                            return;
                        }
                    }
                }
            }
        }
    }
}
