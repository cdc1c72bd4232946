using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for IntegerUpDown.xaml
    /// </summary>
    public partial class IntegerUpDown : UserControl
    {
        #region Member Variables

        /// <summary>
        /// NoneIntReg checks if all char are digital
        /// </summary>
        static Regex NoneIntReg = new Regex("[^0-9]+");

        /// <summary>
        /// Numeric up down control increases or decreases its value by a certain step when up or down button is pressed.
        /// This member stores the result value.
        /// </summary>
        private int _uiValue;
        
        #endregion

        #region Dependency Properties

        /// Dependency property is a property that backed by a dependency property
        /// It encapsulates a CLR property and provides all the functionalities of binding, styling, default values, inheritance etc. 

        /// <summary>
        /// Property Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown),
                new PropertyMetadata(OnValuePropertyChanged));

        /// <summary>
        /// Property IncreaseUnit
        /// </summary>
        public static readonly DependencyProperty IncreaseUnitProperty =
            DependencyProperty.Register("IncreaseUnit", typeof(int), typeof(IntegerUpDown),
                new PropertyMetadata(1));

        /// <summary>
        /// Property Maximum
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown),
            new PropertyMetadata(int.MaxValue));

        /// <summary>
        /// Property Minimum
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown),
                new PropertyMetadata(int.MinValue));

        /// <summary>
        /// Property LabeledBy
        /// </summary>
        public static readonly DependencyProperty LabeledByProperty =
            DependencyProperty.Register("LabeledBy", typeof(UIElement), typeof(IntegerUpDown),
            new PropertyMetadata(new PropertyChangedCallback(OnLabeledByPropertyChanged)));

        /// <summary>
        /// Property AutomationName
        /// </summary>
        public static readonly DependencyProperty AutomationNameProperty =
            DependencyProperty.Register("AutomationName", typeof(string), typeof(IntegerUpDown),
            new PropertyMetadata(new PropertyChangedCallback(OnAutomationNamePropertyChanged)));
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets Dependency Property Value, which stores current value of IntegerUpDown
        /// </summary>

        public int Value
        {
            // Setting Value always rewrites the TextBox through OnValuePropertyChanged, which
            // raises TextChanged and refreshes _uiValue and the button states.
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets Dependency Property IncreaseUnit, which stores step addition to IntegerUpDown when increase or decrease button pressed
        /// </summary>
        public int IncreaseUnit
        {
            get { return (int)GetValue(IncreaseUnitProperty); }
            set { SetValue(IncreaseUnitProperty, value); }
        }

        /// <summary>
        /// Gets or sets Dependency Property Maximum, which stores the maximum permitted value
        /// </summary>
        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Gets or sets Dependency Property Minimum, which stores the minimum permitted value
        /// </summary>
        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Gets or sets Dependency Property LabeledBy, which stores the label UIElement
        /// </summary>
        public UIElement LabeledBy
        {
            get { return (UIElement)GetValue(LabeledByProperty); }
            set { SetValue(LabeledByProperty, value); }
        }

        /// <summary>
        /// Gets or sets Dependency Property AutomationName, which stores the name of this automation object this IntegerUpDown control is connected to
        /// </summary>
        public string AutomationName
        {
            get { return (string)GetValue(AutomationNameProperty); }
            set { SetValue(AutomationNameProperty, value); }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initialize the IntegerUpDown control
        /// </summary>
        public IntegerUpDown()
        {
            // Minimum and Maximum default to the full int range, so the control stays unbounded
            // until both are set.
            InitializeComponent();
        }
        #endregion

        #region Callback

        /// <summary>
        /// When the Value property changes, update the control
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private static void OnValuePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as IntegerUpDown).numberBox.Text = e.NewValue.ToString();
        }

        /// <summary>
        /// When the LabeledBy property changes, update the control
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private static void OnLabeledByPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as IntegerUpDown).numberBox.SetValue(AutomationProperties.LabeledByProperty, e.NewValue);
        }

        /// <summary>
        /// When the AutomationName property changes, update the control
        /// </summary>
        /// <param name="target"></param>
        /// <param name="e"></param>
        private static void OnAutomationNamePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            (target as IntegerUpDown).numberBox.SetValue(AutomationProperties.NameProperty, e.NewValue);
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Update Value when input changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The TextBox text is the source of _uiValue; Value itself is written only by the
            // buttons, the arrow keys and losing focus.
            TextBox tb_input = sender as TextBox;
            this.OnTextChanged(tb_input.Text);
        }

        /// <summary>
        /// Control up down buttons on TextChanged event
        /// </summary>
        /// <param name="numBoxStr"></param>
        private void OnTextChanged(string numBoxStr)
        {
            // An empty box keeps the last _uiValue and the current button states, so erasing the
            // text and leaving the box restores the previous number.
            if (string.IsNullOrEmpty(numBoxStr))
            {
                return;
            }
            else
            {
                int numBoxInt;
                if (int.TryParse(numBoxStr, out numBoxInt))
                {
                    // Out-of-range input is clamped in _uiValue only, and the text is left as
                    // typed. With Minimum 1 and Maximum 10, typing 25 sets _uiValue to 10 and
                    // disables the increase button.
                    this._uiValue = numBoxInt;
                    if (numBoxInt <= this.Minimum)
                    {
                        increaseBtn.IsEnabled = true;
                        decreaseBtn.IsEnabled = false;
                        this._uiValue = Minimum;
                    }
                    else if (numBoxInt >= this.Maximum)
                    {
                        increaseBtn.IsEnabled = false;
                        decreaseBtn.IsEnabled = true;
                        this._uiValue = Maximum;
                    }
                    else
                    {
                        increaseBtn.IsEnabled = true;
                        decreaseBtn.IsEnabled = true;
                    }
                }
                else
                {
                    // Text that is not a valid int, for example an overflow past int.MaxValue,
                    // disables both buttons and leaves _uiValue at its last valid value.
                    increaseBtn.IsEnabled = false;
                    decreaseBtn.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Increase by IncreaseUnit when increase button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void increaseBtn_Click(object sender, RoutedEventArgs e)
        {
            IncreaseAction();
        }

        /// <summary>
        /// Increase Value by IncreaseUnit
        /// </summary>
        private void IncreaseAction()
        {
            // Stepping starts from _uiValue rather than Value, so a typed number not yet committed
            // is used. With _uiValue 7, IncreaseUnit 5 and Maximum 10, the result is 10, not 12.
            int uiValue = this._uiValue;
            uiValue += this.IncreaseUnit;
            // The sum is plain int arithmetic, so a step past int.MaxValue wraps to a negative
            // number before the comparison.
            this._uiValue = uiValue <= Maximum ? uiValue : this.Maximum;
            this.Value = this._uiValue;
            return;
        }

        /// <summary>
        /// Decrease by IncreaseUnit when decrease button is pressed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void decreaseBtn_Click(object sender, RoutedEventArgs e)
        {
            DecreaseAction();
        }

        /// <summary>
        /// Decrease by IncreaseUnit
        /// </summary>
        private void DecreaseAction()
        {
            // Mirrors IncreaseAction. With _uiValue 3, IncreaseUnit 5 and Minimum 0, the result is
            // 0.
            int uiValue = this._uiValue;
            uiValue -= this.IncreaseUnit;
            this._uiValue = uiValue >= Minimum ? uiValue : this.Minimum;
            this.Value = this._uiValue;
            return;
        }

        /// <summary>
        /// Preview input and check if it's illegal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digits may be typed, so a minus sign cannot be entered even when Minimum is
            // below zero.
            if (!IsTextValid(e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Check if text is valid
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static bool IsTextValid(string text)
        {
            // The regex matches any non-digit character; an empty string has none and is accepted.
            if (NoneIntReg.IsMatch(text))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Paste event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text pastes are cancelled. Text is rejected whole if any character is not a
            // digit, so " 12" with a space is refused.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextValid(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Increase / Decrease value with Up / Down arrow key press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down are not marked handled, so the TextBox still receives them after the
            // value changes.
            if (e.IsDown)
            {
                if (e.Key == Key.Up)
                {
                    this.IncreaseAction();
                }
                else if (e.Key == Key.Down)
                {
                    this.DecreaseAction();
                }
            }
        }

        /// <summary>
        /// When textbox are losing focus, update Value property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void numberBox_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Commits only when _uiValue is within bounds; the text handler clamps it, so this
            // fails only when Minimum is greater than Maximum.
            if (this._uiValue >= Minimum && this._uiValue <= Maximum)
            {
                this.Value = this._uiValue;
                // Calling the callback directly rewrites the text even when Value is unchanged.
                // SetValue with an equal value raises no change, and clamped input such as 25
                // would otherwise stay on screen instead of 10.
                OnValuePropertyChanged(this,
                    new DependencyPropertyChangedEventArgs(ValueProperty, this._uiValue, this._uiValue));
            }
        }

        /// <summary>
        /// When UserControl loaded, reset TextBox display automatically
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // make sure displayed value is work
            this.numberBox.Text = this.Value.ToString();
        }
        #endregion

    }
}
