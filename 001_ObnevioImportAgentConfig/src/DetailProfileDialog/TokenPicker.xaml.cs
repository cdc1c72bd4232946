/*
 * Inserts substitution tokens into a TextBox. A button opens a context menu filled from Tokens,
 * and choosing an item writes that item's ValueName into the TextBox held in Tag. A static flag
 * shared by every picker decides whether the raw token is written or its value parsed against
 * TokenContext. CurrentDisplayTokenValue is the per-instance, change-notifying view of that flag
 * and is resynced whenever the menu opens. LfFieldType decides between replacing all text and
 * inserting at the caret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obnevio.ImportAgent.Config.Model;
using Obnevio.ImportAgent.Library;
using Obnevio.RepositoryAccess;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for TokenPicker.xaml
    /// </summary>
    public partial class TokenPicker : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TokensProperty =
            DependencyProperty.Register("Tokens", typeof(ICollection<IATokenItem>), typeof(TokenPicker));
        /// <summary>
        /// Stored as an integer with a default of 83; it is cast to FieldType when an item is
        /// chosen.
        /// </summary>
        public static readonly DependencyProperty LfFieldTypeProperty =
            DependencyProperty.Register("LfFieldType", typeof(int), typeof(TokenPicker),new PropertyMetadata(83));
        public static readonly DependencyProperty TokenContextProperty = DependencyProperty.Register("TokenContext", typeof(FieldTokenSubstituteContext), typeof(TokenPicker));

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _currentDisplayTokenValue;

        public ICollection<IATokenItem> Tokens
        {
            get { return (ICollection<IATokenItem>)GetValue(TokensProperty); }
            set { SetValue(TokensProperty, value); }
        }

        public int LfFieldType
        {
            get { return (int)GetValue(LfFieldTypeProperty); }
            set { SetValue(LfFieldTypeProperty, value); }
        }

        public FieldTokenSubstituteContext TokenContext
        {
            get { return (FieldTokenSubstituteContext)GetValue(TokenContextProperty); }
            set { SetValue(TokenContextProperty, value); }
        }

        /// <summary>
        /// Static, so the token-or-value choice made in one picker carries over to every other
        /// picker and to later menu openings.
        /// </summary>
        public static bool DisplayTokenValue { get; set; }

        public bool CurrentDisplayTokenValue
        {
            get { return _currentDisplayTokenValue; }
            set
            {
                // Returning on an unchanged value stops PropertyChanged from firing each time
                // Button_Click reassigns the same flag.
                if (value == _currentDisplayTokenValue)
                {
                    return;
                }
                _currentDisplayTokenValue = value;
                OnPropertyChanged("CurrentDisplayTokenValue");
                // Writes through to the shared flag so this picker's choice becomes the default
                // for the others.
                if (DisplayTokenValue != _currentDisplayTokenValue)
                    DisplayTokenValue = _currentDisplayTokenValue;
            }
        }



        public TokenPicker()
        {
            InitializeComponent();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;

            // Reassigned on every click, so the menu shows whatever Tokens holds at that moment.
            contextMenu.ItemsSource = Tokens;
            contextMenu.PlacementTarget = btn;
            contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            contextMenu.IsOpen = true;


            // Pass along the current display state when the user clicks
            CurrentDisplayTokenValue = DisplayTokenValue;
        }

        private void Button_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks right-button releases on the button as handled so they stop routing further;
            // the menu is opened from Button_Click.
            e.Handled = true;
        }

        private void contextMenu_ItemClick(object sender, RoutedEventArgs e)
        {
            // The target TextBox must be supplied through Tag; without one the click does nothing.
            var textBox = Tag as TextBox;
            if (textBox == null) return;

            var menuItem = sender as MenuItem;
            // Checkable items are skipped, as are items whose CommandParameter is not an
            // IATokenItem.
            if (menuItem == null || menuItem.IsCheckable) return;

            var tokenItem = menuItem.CommandParameter as IATokenItem;
            if (tokenItem == null) return;


            string str = tokenItem.ValueName;
            // Focus moves to the box before editing, even when ValueName is empty and nothing is
            // inserted.
            textBox.Focus();

            if (!string.IsNullOrEmpty(str))
            {
                // Date, DateTime and Time fields get their whole text replaced; every other type
                // has the text inserted at the caret.
                FieldType fieldType = (FieldType)LfFieldType;

                // If we are displaying the value rather than the token, substitute
                // the actual value into the box
                if (DisplayTokenValue && TokenContext != null)
                {
                    // Register all tokens so we can try to substitute the right value
                    Token token = new Token();
                    // A new Token instance is built on each insertion; nothing is kept between
                    // clicks.
                    token.RegisterAllTokens();
                    IIATokenSubstituteContext context = TokenContext;

                    // Try to substitute, if the token doesn't substitute we get back the token string
                    string tokenSubstitutedValue = token.Parse(str, context);

                    switch (fieldType)
                    {
                        case FieldType.DateTime:
                        case FieldType.Date:
                        case FieldType.Time:
                            textBox.Text = tokenSubstitutedValue;
                            return;
                        default:
                            // Inserts at the caret and moves the caret past the insertion: text
                            // "ab" with caret 1 and value "xyz" gives "axyzb" with caret 4.
                            int startIndex = textBox.CaretIndex;
                            textBox.Text = textBox.Text.Insert(startIndex, tokenSubstitutedValue);
                            textBox.CaretIndex = startIndex + tokenSubstitutedValue.Length;
                            break;
                    }
                }
                else
                {
                    switch (fieldType)
                    {
                        case FieldType.DateTime:
                        case FieldType.Date:
                        case FieldType.Time:
                            textBox.Text = str;
                            return;
                        default:
                            // Same caret insertion as the substituted branch, using the raw token
                            // text.
                            int startIndex = textBox.CaretIndex;
                            textBox.Text = textBox.Text.Insert(startIndex, str);
                            textBox.CaretIndex = startIndex + str.Length;
                            break;
                    }
                }
            }
        }

        #region Menu Item Styling
        private void OnSubmenuOpening(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item == null) return;

            var tokenItem = item.CommandParameter as IATokenItem;
            if (tokenItem == null) return;

            var children = tokenItem.Children;
        }
        #endregion
    }
}
