using Obnevio.EmailArchive.ConfigUtility.LocalResources;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// Interaction logic for DateTimePicker.xaml
    /// </summary>
    public partial class DateTimePicker : UserControl
    {
        /// <summary>
        /// These are field type codes used to pick the text format; any other value, including the
        /// default 83, falls back to the full date and time text.
        /// </summary>
        private const int DateFieldType = 68;
        private const int DateTimeFieldType = 65;

        /// <summary>
        /// Determines whether pick time and date or pick date only.
        /// </summary>
        public static readonly DependencyProperty LfFieldTypeProperty = DependencyProperty.Register("LfFieldType",
            typeof(int),
            typeof(DateTimePicker),
            new PropertyMetadata(83));

        public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat",
            typeof(string),
            typeof(DateTimePicker),
            new PropertyMetadata());

        public static readonly DependencyProperty AutomationHelpTextProperty = DependencyProperty.Register("AutomationHelpText",
            typeof(string),
            typeof(DateTimePicker),
            new PropertyMetadata(OnAutomationHelpTextPropertyChanged));

        /// <summary>
        /// Value of the ObneVio field type
        /// </summary>
        public int LfFieldType
        {
            get { return (int)GetValue(LfFieldTypeProperty); }
            set { SetValue(LfFieldTypeProperty, value); }
        }

        /// <summary>
        /// Parse the date time using the provided format.
        /// If user did not provide a format, defaults to US format.
        /// </summary>
        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }

        public string AutomationHelpText
        {
            get { return (string)GetValue(AutomationHelpTextProperty); }
            set { SetValue(AutomationHelpTextProperty, value); }
        }

        /// <summary>
        /// DateTimePickert's constructors
        /// </summary>
        public DateTimePicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Parse a string into a date, countering against the date formatting.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private DateTime? ParseDate(string text)
        {
            DateTime result;

            // Current-culture parsing is tried first, so DateFormat only applies to text that
            // culture cannot read.
            if (DateTime.TryParse(text, out result))
            {
                return result;
            }
            else if (!String.IsNullOrEmpty(this.DateFormat) && DateTime.TryParseExact(text, this.DateFormat, null, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        #region Accessibility ...
        /// <summary>
        /// Handler for Automation HelpText property changed, update the value of HelpTextProperty of inner control
        /// </summary>
        /// <param name="target">DependencyObject has this property</param>
        /// <param name="e">property event args</param>
        private static void OnAutomationHelpTextPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var control = target as DateTimePicker;
            control.calendarButton.SetValue(System.Windows.Automation.AutomationProperties.HelpTextProperty, e.NewValue);
        }
        #endregion
        /// <summary>
        /// The right-click mouse function is used for OCX.
        /// Setting the calenderButton's IsChecked to false to make sure the calender can be open without using right-click.
        /// </summary>
        /// <param name="sender">Sender of right mouse button click</param>
        /// <param name="e">Right mouse button event args.</param>
        private void calendarControl_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Unchecking the toggle button closes the popup through the two-way IsOpen binding.
            calendarButton.IsChecked = false;
        }

        /// <summary>
        /// Modifies the value of the selected date in the calendarControl.
        /// </summary>
        /// <param name="sender">Sender of date selection changed on the calendarControl</param>
        /// <param name="e">Selection changed event args</param>
        private void calendarControl_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (calendarControl.SelectedDate == null)
            {
                return;
            }

            DateTime newDate = calendarControl.SelectedDate.Value;

            // Selecting the date that was already shown when the popup opened is ignored, so the
            // popup stays open and the text is not rewritten.
            if (_currentDate != null && newDate == _currentDate.Value)
            {
                return;
            }

            calendarButton.IsChecked = false;
            // The target text box is passed in through Tag; without one, the picked date goes
            // nowhere.
            var targetTextBox = this.Tag as TextBox;
            if (targetTextBox == null)
            {
                return;
            }
            targetTextBox.Focus();

            if (
                LfFieldType == DateFieldType
                )
            {
                // ToShortDateString and ToString both use the current culture, which matches the
                // parse attempted first in ParseDate.
                targetTextBox.Text = newDate.ToShortDateString();
            }
            else if (
                LfFieldType == DateTimeFieldType
                )
            {
                targetTextBox.Text = newDate.ToString();
            }
            else
            {
                // only comes here when Date field Configured as the same with DateTime Fiel.
                // Since currently we dont provide support on date field, here we just do something pseudo,
                // cont fire exception, is ok.
                targetTextBox.Text = newDate.ToString();
            }
        }

        /// <summary>
        /// Calendar popup event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void calendarButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var targetTextBox = this.Tag as TextBox;
            if (targetTextBox == null)
            {
                return;
            }

            // Text that cannot be parsed clears the selection and shows the current month instead.
            DateTime? newDate = ParseDate(targetTextBox.Text);

            if (newDate != null)
            {
                _currentDate = newDate;
                calendarControl.SelectedDate = newDate;
                calendarControl.DisplayDate = (DateTime)newDate;
            }
            else
            {
                _currentDate = null;
                calendarControl.SelectedDate = null;
                calendarControl.DisplayDate = System.DateTime.Now;
            }
        }

        /// <summary>
        /// This function determines where the focus should be gaven to.
        /// Since some of the popup panels are invisible it was
        /// provocation focus loss and had to be managed though this function.
        /// </summary>
        /// <param name="sender">This object</param>
        /// <param name="e">This property changed EventArgs</param>
        private void CalendarPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The focus moves into the calendar when the popup shows and back to the button when
            // it hides, so keyboard focus is not lost on the hidden panel.
            if (e.NewValue is bool)
            {
                if ((bool)e.NewValue == true)
                {
                    this.calendarControl.Focus();
                }
                else
                {
                    this.calendarButton.Focus();
                }
            }
        }

        private DateTime? _currentDate = null;
    }
}
