/*
 * Splits the column types between an available list and a displayed list, and orders the displayed
 * one. The displayed list starts with the saved columns, and the available list gets every other
 * type except Unknown. Add and Remove move the selected item between the lists, and Up and Down
 * shift it within the displayed list. Only OK writes the displayed list back through
 * ProfileColumnPersistence, so Cancel leaves the saved columns as they were.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.LocalResources;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Chooses the profile list's columns and their order. It starts from the saved columns (the
    /// four default columns when none are saved) and OK saves the new choice.
    /// </summary>
    public class ChooseColumnsDlg : Form
    {
        private readonly ListBox _lstAvailable = new ListBox { Width = 170, Height = 200 };
        private readonly ListBox _lstDisplayed = new ListBox { Width = 170, Height = 200 };

        public ChooseColumnsDlg()
        {
            Text = DialogResources.ChooseColumnsDlg_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(500, 330);

            ICollection saved = ProfileColumnPersistence.LoadColumns();
            // With nothing saved, the dialog opens on the four default columns, and every other
            // type is offered as available.
            if (saved.Count == 0)
            {
                saved = new[] { new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Name),
                    new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.MonitoredDirectory),
                    new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Schedule),
                    new ProfileColumnHeader(ProfileColumnHeader.ProfileColumnType.Repository) };
            }
            // Both lists show each header's Text property rather than its ToString result.
            _lstAvailable.DisplayMember = _lstDisplayed.DisplayMember = "Text";
            foreach (ProfileColumnHeader col in saved)
            {
                _lstDisplayed.Items.Add(col);
            }
            foreach (ProfileColumnHeader.ProfileColumnType type in Enum.GetValues(typeof(ProfileColumnHeader.ProfileColumnType)))
            {
                // Unknown is never offered, and a type already displayed is not listed as
                // available too.
                if (type != ProfileColumnHeader.ProfileColumnType.Unknown && IndexOf(_lstDisplayed, type) < 0)
                    _lstAvailable.Items.Add(new ProfileColumnHeader(type));
            }

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            Label label = new Label { Text = DialogResources.ChooseColumnsDlg_Label1 + " " + DialogResources.ChooseColumnsDlg_Label2, AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0) };
            panel.Controls.Add(label);
            panel.SetFlowBreak(label, true);
            FlowLayoutPanel moves = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            // Each move button runs a lambda over the two shared list boxes; Add goes from
            // available to displayed and Remove the other way.
            moves.Controls.Add(NewButton(DialogResources.ChooseColumnsDlg_BtnAddColumn, DialogResources.ChooseColumnsDlg_AccessibleName_BtnAddColumn, (s, e) => Move(_lstAvailable, _lstDisplayed)));
            moves.Controls.Add(NewButton(DialogResources.ChooseColumnsDlg_BtnRemoveColumn, DialogResources.ChooseColumnsDlg_AccessibleName_BtnRemoveColumn, (s, e) => Move(_lstDisplayed, _lstAvailable)));
            moves.Controls.Add(NewButton(DialogResources.ChooseColumnsDlg_BtnMoveUp, null, (s, e) => Shift(-1)));
            moves.Controls.Add(NewButton(DialogResources.ChooseColumnsDlg_BtnMoveDown, null, (s, e) => Shift(1)));
            panel.Controls.AddRange(new Control[] { _lstAvailable, moves, _lstDisplayed });
            panel.SetFlowBreak(_lstDisplayed, true);
            Button btnOK = NewButton(DialogResources.Btn_OK_Content, null, btnOK_Click);
            Button btnCancel = NewButton(DialogResources.Btn_Cancel_Content, null, null);
            btnCancel.DialogResult = DialogResult.Cancel;
            panel.Controls.AddRange(new Control[] { btnOK, btnCancel });
            Controls.Add(panel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private static Button NewButton(string text, string accessibleName, EventHandler click)
        {
            // Passing null for click leaves the button with no handler. Cancel relies on this and
            // closes only through its DialogResult.
            Button button = new Button { Text = text, AccessibleName = accessibleName };
            if (click != null)
                button.Click += click;
            return button;
        }

        /// <summary>
        /// Does a linear scan by column type and returns -1 when the type is absent. Every item is
        /// cast to ProfileColumnHeader, so the lists must hold only that type.
        /// </summary>
        private static int IndexOf(ListBox list, ProfileColumnHeader.ProfileColumnType type)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                if (((ProfileColumnHeader)list.Items[i]).ColType == type)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Nothing happens when the source has no selection. The moved item is appended to the end
        /// of the target and selected there, so Up or Down can act on it straight after Add.
        /// </summary>
        private static void Move(ListBox from, ListBox to)
        {
            if (from.SelectedItem == null)
                return;
            object item = from.SelectedItem;
            from.Items.Remove(item);
            to.SelectedIndex = to.Items.Add(item);
        }

        /// <summary>
        /// The move is ignored when nothing is selected or the target slot is out of range. For
        /// example, index 0 with step -1 gives -1, and with 4 items index 3 with step 1 gives 4.
        /// Otherwise the item is removed and reinserted one place over, then reselected so repeated
        /// clicks keep moving it.
        /// </summary>
        private void Shift(int step)
        {
            int index = _lstDisplayed.SelectedIndex;
            if (index < 0 || index + step < 0 || index + step >= _lstDisplayed.Items.Count)
                return;
            object item = _lstDisplayed.Items[index];
            _lstDisplayed.Items.RemoveAt(index);
            _lstDisplayed.Items.Insert(index + step, item);
            _lstDisplayed.SelectedIndex = index + step;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Items are saved in their displayed order, which becomes the column order.
            ProfileColumnPersistence.SaveColumns(_lstDisplayed.Items);
            DialogResult = DialogResult.OK;
        }
    }
}
