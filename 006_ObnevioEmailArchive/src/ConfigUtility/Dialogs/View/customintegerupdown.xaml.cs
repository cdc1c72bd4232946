using System.Linq;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows;
using System.Windows.Markup;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    /// <summary>
    /// This CustomIntegerUpDown control adds following func:
    ///     1. Automation property provides the flexibility for developers to assign different AutomationProperties.Name bound to value
    ///     2. Changeablle Increase value by setting “IncreaseUnit” property
    ///     3. Optimized UI Layout for keyboard access
    ///     4. Provides extra dependency properties, IncreaseUnit, Maximum and Minimum.
    /// </summary>
    public partial class CustomIntegerUpDown : UserControl
    {
        #region DependencyProperties
        /// <summary>
        /// Setting Value rewrites the text box through OnValuePropertyChanged, which raises
        /// TextChanged and so re-runs the limit check on the new number.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
                            DependencyProperty.Register("Value", typeof(int), typeof(CustomIntegerUpDown),
                            new PropertyMetadata(OnValuePropertyChanged));

        public static readonly DependencyProperty IncreaseUnitProperty =
                            DependencyProperty.Register("IncreaseUnit", typeof(int), typeof(CustomIntegerUpDown),
                            new PropertyMetadata(1));

        public static readonly DependencyProperty MaximumProperty =
                            DependencyProperty.Register("MaximumProperty", typeof(int), typeof(CustomIntegerUpDown),
                            new PropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty MinimumProperty =
                            DependencyProperty.Register("MinimumProperty", typeof(int), typeof(CustomIntegerUpDown),
                            new PropertyMetadata(int.MinValue));

        /// <summary>
        /// Provides the flexibility for developers to assign different Automation 
        /// Name bound to value
        /// </summary>
        public static readonly DependencyProperty AutomationNameProperty =
                            DependencyProperty.Register("AutomationName", typeof(string), typeof(CustomIntegerUpDown),
                            new PropertyMetadata(OnAutomationNamePropertyChanged));

        /// <summary>
        /// Property for int value
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Increase the Value Unit
        /// </summary>
        public int IncreaseUnit
        {
            get { return (int)GetValue(IncreaseUnitProperty); }
            set { SetValue(IncreaseUnitProperty, value); }
        }

        /// <summary>
        /// Value Maximum allowed
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Value Minimum allowed.
        /// </summary>
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public string AutomationName
        {
            get { return (string)GetValue(AutomationNameProperty); }
            set { SetValue(AutomationNameProperty, value); }
        }
        #endregion

        #region Private Member Properties...

        /// <summary>
        /// Matches any run of non-digit characters, so a minus sign is refused too and negative
        /// numbers cannot be typed or pasted.
        /// </summary>
        private static Regex NoneIntReg = new Regex(@"[^0-9]+");

        // User could enter any int from UI, but utill leaving the box, we are not sure.
        // so we keep _uiValue as shadow copy of private int and implement logic itself.
        private int _uiValue;

        #endregion

        #region Constructor...
        /// <summary>
        /// Right-to-left UI cultures mirror the layout so the buttons sit on the reading-order side
        /// of the box.
        /// </summary>
        public CustomIntegerUpDown()
        {
            InitializeComponent();
            if (System.Threading.Thread.CurrentThread.CurrentUICulture.
                TextInfo.IsRightToLeft)
            {
                FlowDirection = FlowDirection.RightToLeft;
            }
        }
        #endregion

        #region Accessibility ...

        /// <summary>
        /// On value property changed, update the number display, then to fire text changed event
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private static void OnValuePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as CustomIntegerUpDown).numberBox.Text = e.NewValue.ToString();
        }

        /// <summary>
        /// On Automation Name property changed handler, update the value of AutomationNameProperty and HelpTextProperty of inner controls
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private static void OnAutomationNamePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            // The text box takes the name itself, while both buttons take it as help text, so each
            // reads out which value it changes.
            var control = target as CustomIntegerUpDown;
            control.numberBox.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, e.NewValue);
            control.increaseBtn.SetValue(System.Windows.Automation.AutomationProperties.HelpTextProperty, e.NewValue);
            control.decreaseBtn.SetValue(System.Windows.Automation.AutomationProperties.HelpTextProperty, e.NewValue);
        }
        #endregion
        #region EventHandlers ...
        /// <summary>
        /// Text change event, user could change value in this control by writing new value into the 
        /// TextBox, this handler would pass new value into OnTextChanged() function
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox newValue = sender as TextBox;
            OnTextChanged(newValue.Text);
        }
        //<summary>
        //This function validate the string value in textbox write some logic for 
        //CustomIntegerUpDown Increase/Decrease Button's Enabled Property
        //</summary>
        //<param name = "numBoxStr"></param>
        private void OnTextChanged(string numBoxStr)
        {
            // At this stage, we have only number in the string.
            if (!string.IsNullOrEmpty(numBoxStr))
            {
                // Empty text leaves _uiValue and the button states as they were, so clearing the
                // box keeps the last valid number in play.
                int parsedValue;
                // Digits-only text can still overflow int, for example "99999999999"; TryParse
                // then fails and both buttons are disabled.
                if (int.TryParse(numBoxStr, out parsedValue))
                {
                    _uiValue = parsedValue;

                    // now, the number is valid, validate the upper and lower limit
                    if (_uiValue <= Minimum)
                    {
                        increaseBtn.IsEnabled = true;
                        decreaseBtn.IsEnabled = false;
                        // leave the value in textbox as is for UX feedback
                        _uiValue = Minimum;
                    }
                    else if (_uiValue >= Maximum)
                    {
                        increaseBtn.IsEnabled = false;
                        decreaseBtn.IsEnabled = true;
                        _uiValue = Maximum;
                    }
                    else
                    {
                        increaseBtn.IsEnabled = true;
                        decreaseBtn.IsEnabled = true;
                    }
                }
                else
                {
                    // number del
                    increaseBtn.IsEnabled = false;
                    decreaseBtn.IsEnabled = false;
                }
            }
        }

        #region Control logic for control buttons

        private void increaseBtn_Click(object sender, RoutedEventArgs e)
        {
            IncreaseAction();
        }

        /// <summary>
        /// Incrase valuem _UiValue += IncreaseUnit
        /// </summary>
        private void IncreaseAction()
        {
            // Adding IncreaseUnit to a value near int.MaxValue wraps to a negative number, which
            // passes the Maximum check and is stored as is.
            var tempValue = _uiValue;
            tempValue += IncreaseUnit;

            // With Maximum 10, IncreaseUnit 3 and value 9, the sum 12 is cut to 10.
            _uiValue = tempValue <= Maximum ? tempValue : Maximum;
            // Assigning Value updates the text box, and TextChanged then sets the button states
            // for the new value.
            this.Value = _uiValue;
        }

        private void decreaseBtn_Click(object sender, RoutedEventArgs e)
        {
            DecreaseAction();
        }

        /// <summary>
        /// Decrease value, _UiValue -= IncreaseUnit
        /// </summary>
        private void DecreaseAction()
        {
            var tempValue = _uiValue;
            tempValue -= IncreaseUnit;

            // With Minimum 0, IncreaseUnit 3 and value 2, the result -1 is raised to 0.
            _uiValue = tempValue >= Minimum ? tempValue : Minimum;
            this.Value = _uiValue;
        }

        #endregion

        #region Deny non-LfInteger(32) input from UI.
        private void numberBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed character before it reaches the text box.
            e.Handled = !IsTextValid(e.Text);
        }

        private static bool IsTextValid(string text)
        {
            return !NoneIntReg.IsMatch(text);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that carry no string data are cancelled as well, so only digit-only text ever
            // gets pasted in.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextValid(text))
                {
                    // failed verification, cancel the action.
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        #endregion

        #region Change from dragging to direct KEYBOARD INPUT.
        /// <summary>
        /// 1. Allows user to focus on TextBox to enable keyboard input from user.
        /// 2. Allows user to Use Arrow-Up/Down key to control CustomIntegerUpDown Value increase/decrease
        /// just as other common Num Input Box implement.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown fires before the text box handles the key, so Up and Down change the
            // value instead of moving the caret.
            if (e.IsDown && e.Key == Key.Up)
            {
                // ArrowUp
                IncreaseAction();
            }
            else if (e.IsDown && e.Key == Key.Down)
            {
                // ArrowDown
                DecreaseAction();
            }
        }
        private void numberBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // _uiValue is already clamped, so this holds unless Minimum is greater than Maximum.
            if (_uiValue >= Minimum && _uiValue <= Maximum)
            {
                Value = _uiValue;
                // Value may equal _uiValue already, in which case no change callback fires;
                // calling it directly replaces out-of-range text with the clamped number.
                OnValuePropertyChanged(this, new DependencyPropertyChangedEventArgs(ValueProperty, _uiValue,_uiValue));
            }
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The change callback fires only when Value differs from its default, so a value of 0
            // would otherwise leave the box empty.
            numberBox.Text = Value.ToString();
        }

        #endregion
    }
}
