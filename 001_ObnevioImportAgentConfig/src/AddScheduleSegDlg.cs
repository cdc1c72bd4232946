/*
 * Edits one ScheduleSegment through two day drop-downs and two HH:mm spin pickers. The constructor
 * loads the given segment into the controls. Only the OK handler builds a new segment back from
 * them and stores it in Segment, so after Cancel Segment stays null. The parameterless constructor
 * opens on Monday 8:00 to Monday 17:00.
 */
using System;
using System.Windows.Forms;
using Obnevio.ImportAgent.Config.LocalResources;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Adds or edits one schedule segment: a start and an end day and time of the week.
    /// </summary>
    public class AddScheduleSegDlg : Form
    {
        private readonly ComboBox _cmbFromDay = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
        private readonly DateTimePicker _dtpFrom = NewTimePicker();
        private readonly ComboBox _cmbToDay = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
        private readonly DateTimePicker _dtpTo = NewTimePicker();

        /// <summary>
        /// The segment built from the controls when OK is pressed.
        /// </summary>
        public ScheduleSegment Segment { get; private set; }

        public AddScheduleSegDlg() : this(new ScheduleSegment(new TimeOfWeek(DayOfWeek.Monday, 8, 0), new TimeOfWeek(DayOfWeek.Monday, 17, 0)))
        {
        }

        public AddScheduleSegDlg(ScheduleSegment segment)
        {
            Text = DialogResources.AddScheduleSegDlg_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 150);
            // Enum.GetValues returns the DayOfWeek values sorted by value, Sunday (0) to Saturday
            // (6), so a combo's index i always means (DayOfWeek)i both when loading and when
            // building the segment.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                _cmbFromDay.Items.Add(ScheduleSegment.DayToString(day));
                _cmbToDay.Items.Add(ScheduleSegment.DayToString(day));
            }
            // This relies on that index order: a segment starting on Wednesday (3) selects the
            // fourth item.
            _cmbFromDay.SelectedIndex = (int)segment.twFrom.day;
            _cmbToDay.SelectedIndex = (int)segment.twTo.day;
            // Only the picker's hour and minute are read back, so today's date is just a carrier.
            // Hour 17 and minute 0 show as "17:00".
            _dtpFrom.Value = DateTime.Today.AddHours(segment.twFrom.hour).AddMinutes(segment.twFrom.minute);
            _dtpTo.Value = DateTime.Today.AddHours(segment.twTo.hour).AddMinutes(segment.twTo.minute);

            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            panel.Controls.Add(new Label { Text = DialogResources.AddScheduleSegDlg_Label2, AutoSize = true });
            // Flow breaks put the label, the "from" row, the "to" row and the buttons on separate
            // lines.
            panel.SetFlowBreak(panel.Controls[0], true);
            panel.Controls.AddRange(new Control[] { _cmbFromDay, _dtpFrom });
            panel.SetFlowBreak(_dtpFrom, true);
            panel.Controls.AddRange(new Control[] { _cmbToDay, _dtpTo });
            panel.SetFlowBreak(_dtpTo, true);
            // OK has no DialogResult of its own, so the form closes only after btnOK_Click has
            // built Segment and set DialogResult.
            Button btnOK = new Button { Text = DialogResources.Btn_OK_Content };
            Button btnCancel = new Button { Text = DialogResources.Btn_Cancel_Content, DialogResult = DialogResult.Cancel };
            btnOK.Click += btnOK_Click;
            panel.Controls.AddRange(new Control[] { btnOK, btnCancel });
            Controls.Add(panel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// ShowUpDown gives spin buttons instead of a calendar, and the custom format shows only
        /// 24-hour hours and minutes.
        /// </summary>
        private static DateTimePicker NewTimePicker()
        {
            return new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, Width = 80 };
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Seconds are not carried over. The day comes from the combo index, as explained at
            // the loading loop.
            Segment = new ScheduleSegment(
                new TimeOfWeek((DayOfWeek)_cmbFromDay.SelectedIndex, _dtpFrom.Value.Hour, _dtpFrom.Value.Minute),
                new TimeOfWeek((DayOfWeek)_cmbToDay.SelectedIndex, _dtpTo.Value.Hour, _dtpTo.Value.Minute));
            DialogResult = DialogResult.OK;
        }
    }
}
