/*
 * Keeps an editable list of field values that ends with a blank placeholder row (IsExtra true) for
 * entering the next value. The bound FieldValue collection seeds a private working list, and all
 * edits happen on that working list. After a delete, a source update or a closed drop-down, the
 * control republishes FieldValue as a fresh collection of only the non-placeholder entries, which
 * re-enters the property callback.
 */
using Obnevio.EmailArchive.ConfigUtility.Dialogs.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obnevio.EmailArchive.ConfigUtility.Dialogs.View
{
    public partial class MultiValueControl : UserControl
    {
        public static readonly DependencyProperty FieldValueProperty = DependencyProperty.Register("FieldValue", typeof(ObservableCollection<LFFieldValueModel>), typeof(MultiValueControl), new PropertyMetadata(OnFieldValuePropertyChanged));
        public static readonly DependencyProperty FieldValueMappingProperty = DependencyProperty.Register("FieldValueMapping", typeof(LFFieldValueMappingModel), typeof(MultiValueControl), new PropertyMetadata(OnFieldValueMappingPropertyChanged));
        private ObservableCollection<LFFieldValueModel> _fieldValueInternal;

        public MultiValueControl()
        {
            InitializeComponent();
        }

        public LFFieldValueMappingModel FieldValueMapping
        {
            get { return (LFFieldValueMappingModel)GetValue(FieldValueMappingProperty); }
            set { SetValue(FieldValueMappingProperty, value); }
        }

        public ObservableCollection<LFFieldValueModel> FieldValue
        {
            get { return (ObservableCollection<LFFieldValueModel>)GetValue(FieldValueProperty); }
            set { SetValue(FieldValueProperty, value); }
        }

        /// <summary>
        /// Working list shown by the template; it is created empty on first read, so reading it
        /// through this property never yields null.
        /// </summary>
        public ObservableCollection<LFFieldValueModel> FieldValueCopy
        {
            get
            {
                if (this._fieldValueInternal == null)
                {
                    this._fieldValueInternal = new ObservableCollection<LFFieldValueModel>();
                }
                return this._fieldValueInternal;
            }
            set
            {
                this._fieldValueInternal = value;
            }
        }

        private static void OnFieldValuePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is MultiValueControl me)
            {
                // Items are copied only while the working list is empty, so later collections
                // assigned to FieldValue, including the control's own republished ones, are not
                // merged in.
                if (me.FieldValueCopy.Count == 0 && e.NewValue != null)
                {
                    foreach (var v in e.NewValue as ObservableCollection<LFFieldValueModel>)
                    {
                        me.FieldValueCopy.Add(v);
                    }
                }

                // Ensures the list ends with a blank row; if a delete removed the placeholder
                // itself, the republished FieldValue arrives here and a new placeholder is
                // appended.
                if (me.FieldValueCopy.Count == 0 || !me.FieldValueCopy.Last().IsExtra)
                {
                    me.FieldValueCopy.Add(new LFFieldValueModel() { IsExtra = true });
                }
            }
        }

        private static void OnFieldValueMappingPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DeleteTempBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button currentButton)
            {
                if (currentButton.DataContext is LFFieldValueModel selectedFieldValue)
                {
                    FieldValueCopy.Remove(selectedFieldValue);
                    // A new collection instance is assigned so the dependency property sees a
                    // changed value and notifies bindings; placeholder rows are filtered out.
                    FieldValue = new ObservableCollection<LFFieldValueModel>(_fieldValueInternal.Where(x => x.IsExtra == false).ToList());
                }
            }
        }

        private void TemplateFieldMultiBox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ProcessExtraFieldValue();
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ProcessExtraFieldValue();
        }

        private void ProcessExtraFieldValue()
        {
            // Expects at least the placeholder to be present, which the FieldValue callback
            // ensures once FieldValue has been set. Example: for [A, blank], when the user fills
            // the blank with X, X becomes a real entry and a new blank is appended to give [A, X,
            // blank]; FieldValue becomes [A, X].
            if (_fieldValueInternal.Last()?.Value != null)
            {
                _fieldValueInternal.Last().IsExtra = false;
                _fieldValueInternal.Add(new LFFieldValueModel() { IsExtra = true });
            }
            FieldValue = new ObservableCollection<LFFieldValueModel>(_fieldValueInternal.Where(x => x.IsExtra == false).ToList());
        }
    }
}
