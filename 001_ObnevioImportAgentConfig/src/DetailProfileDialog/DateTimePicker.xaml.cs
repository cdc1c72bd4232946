using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObnevioFieldType = Obnevio.RepositoryAccess.FieldType;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for DateTimePicker.xaml
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        /// <summary>
        /// Shows a calendar in a popup and writes the picked date into the TextBox held in Tag;
        /// with no TextBox in Tag the picker changes nothing.
        /// </summary>
        public DateTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds a ObnevioFieldType cast to int and chooses the text format written back; it
        /// defaults to String, which takes the general date-and-time format.
        /// </summary>
        public static readonly DependencyProperty LfFieldTypeProperty = DependencyProperty.Register("LfFieldType", typeof(int), typeof(DateTimePicker), new PropertyMetadata((int)ObnevioFieldType.String));

        public int LfFieldType
        {
            get { return (int)GetValue(LfFieldTypeProperty); }
            set { SetValue(LfFieldTypeProperty, value); }
        }

        /// <summary>
        /// Used only when the current culture cannot parse the text; when null or empty the
        /// exact-format step is skipped.
        /// </summary>
        public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat", typeof(string), typeof(DateTimePicker), new PropertyMetadata());

        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }

        /// <summary>
        /// The date read from the text box when the calendar was opened, so that selecting it again
        /// does not rewrite the text.
        /// </summary>
        private DateTime? _currentDate;

        /// <summary>
        /// Parse the text to dateTime. If CultureInfo parse fails, will parse it w/ DateFormat
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private DateTime? ParseDate(String text)
        {
            DateTime time;
            // Current-culture parsing comes first, so an input both forms accept is read the
            // culture's way, not by DateFormat.
            if (DateTime.TryParse(text, out time))
            {
                return time;
            }
            else if (!string.IsNullOrEmpty(DateFormat) && DateTime.TryParseExact(text, DateFormat,
                            null, DateTimeStyles.AllowWhiteSpaces, out time))
            {
                return time;
            }

            // Unparseable text gives null, and the calendar then opens on today with nothing
            // selected.
            return null;
        }

        // turn off calendar
        private void calendarControl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            calendarButton.IsChecked = false;
        }

        // Put the selected date into the text box
        private void calendarControl_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection raises this event too and must leave the text alone.
            if (!calendarControl.SelectedDate.HasValue)
            {
                return;
            }

            DateTime date = (DateTime)calendarControl.SelectedDate;

            // Setting SelectedDate while opening raises this event; without this check opening the
            // calendar would close it and reformat the text.
            if (_currentDate.HasValue && date == _currentDate)
            {
                return;
            }

            // hide the selection calendar
            calendarButton.IsChecked = false;

            // modify the textbox in the dialog
            var textbox = Tag as TextBox;
            if (textbox != null)
            {
                // Focus moves before the text is set, so the box has focus when its text changes.
                textbox.Focus();

                if (LfFieldType == (int)ObnevioFieldType.Date)
                {
                    // special case for date
                    textbox.Text = date.ToShortDateString();
                }
                else if (LfFieldType == (int)ObnevioFieldType.DateTime)
                {
                    // special case for date time
                    textbox.Text = date.ToString();
                }
                else
                {
                    // spelcial case for Time (ObnevioFieldType.Time) and others
                    textbox.Text = date.ToString();
                }
            }
        }

        // sets the calendar to the current month and selects the date in the text box
        private void calendarButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var textBox = Tag as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Runs before the toggle opens the popup, so the calendar shows the box's date as soon
            // as it appears.
            DateTime? time = ParseDate(textBox.Text); 
            if (time.HasValue)
            {
                _currentDate = time;
                calendarControl.SelectedDate = time;
                calendarControl.DisplayDate = time.Value;
            }
            else
            {
                _currentDate = null;
                calendarControl.SelectedDate = null;
                // With no date selected the calendar shows the current month.
                calendarControl.DisplayDate = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Put the keyboard focus to the selected date
        /// </summary>
        private void calendarControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus follows the popup: the calendar gets it on opening and the toggle button gets
            // it back on closing, so keyboard users are not left on a hidden element.
            if (e.NewValue is bool)
            {
                if ((bool)e.NewValue)
                {
                    calendarControl.Focus();
                }
                else
                {
                    calendarButton.Focus();
                }
            }
        }
    }
}
