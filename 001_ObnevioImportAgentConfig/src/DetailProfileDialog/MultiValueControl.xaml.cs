/*
 * Keeps a working copy of the field values whose last row is an empty entry flagged IsExtra, used
 * as the slot for the next value. When FieldValue is assigned, the change callback reseeds the
 * copy if its contents differ and then makes sure the trailing extra row exists. Deleting a row or
 * filling in the extra row edits the copy, then publishes a fresh collection of the non-extra rows
 * to FieldValue. That reruns the callback, and since the collection matches the copy, only the
 * trailing-row check acts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obnevio.ImportAgent.Config.DetailProfileDialog
{
    /// <summary>
    /// Interaction logic for MultiValueControl.xaml
    /// </summary>
    public partial class MultiValueControl : UserControl
    {
        /// <summary>
        /// Backing store for FieldValueCopy; the getter creates it on first read, and the event
        /// handlers below use it directly.
        /// </summary>
        ObservableCollection<Model.LFFieldValueModel> _fieldValueInternal;

        /// <summary>
        /// Identifies the field value dependency property
        /// </summary>
        public static readonly DependencyProperty FieldValueProperty =
            DependencyProperty.Register("FieldValue", typeof(ObservableCollection<Model.LFFieldValueModel>), typeof(MultiValueControl), new PropertyMetadata(OnFieldValuePropertyChanged));
        /// <summary>
        /// Identified the field value mapping dependency property
        /// </summary>
        public static readonly DependencyProperty FieldValueMappingProperty =
            DependencyProperty.Register("FieldValueMapping", typeof(Model.LFFieldValueMappingModel), typeof(MultiValueControl), new PropertyMetadata(OnFieldValueMappingPropertyChanged));
        public static readonly DependencyProperty TokenContextProperty = DependencyProperty.Register("TokenContext", typeof(Model.FieldTokenSubstituteContext), typeof(MultiValueControl));

        public MultiValueControl()
        {
            InitializeComponent();
        }

        public Model.LFFieldValueMappingModel FieldValueMapping
        {
            get
            {
                var fieldValue = (Model.LFFieldValueMappingModel)this.GetValue(FieldValueMappingProperty);
                return fieldValue;
            }
            set
            {
                this.SetValue(FieldValueMappingProperty, value);
            }
        }

        public ObservableCollection<Model.LFFieldValueModel> FieldValue
        {
            get
            {
                var fieldValue = (ObservableCollection<Model.LFFieldValueModel>)this.GetValue(FieldValueProperty);
                return fieldValue;
            }
            set
            {
                this.SetValue(FieldValueProperty, value);
            }
        }

        public Model.FieldTokenSubstituteContext TokenContext
        {
            get
            {
                return (Model.FieldTokenSubstituteContext)this.GetValue(TokenContextProperty);
            }
            set
            {
                this.SetValue(TokenContextProperty, value);
            }
        }

        static void OnFieldValuePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            if (target is MultiValueControl control)
            {
                //if there is no field value,add an extra field
                if (!((e.NewValue as ObservableCollection<Model.LFFieldValueModel>) ?? Enumerable.Empty<Model.LFFieldValueModel>()).SequenceEqual(control.FieldValueCopy.Where(x => !x.IsExtra)))
                {
                    // The copy is reseeded only when the new value differs from its non-extra rows,
                    // so the assignments this control makes itself never replace the rows being
                    // edited.
                    control.FieldValueCopy.Clear();
                    if (e.NewValue is ObservableCollection<Model.LFFieldValueModel> newValue)
                    {
                        // A snapshot of the new collection is copied. The copy holds the same row
                        // objects, so edits to a row show through both collections.
                        foreach (var val in newValue.ToList())
                        {
                            control.FieldValueCopy.Add(val);
                        }
                    }
                }
                // Runs even when the copy was not reseeded. For example, a copy [A] becomes [A,
                // extra], while [A, extra] is left unchanged.
                if (control.FieldValueCopy.Count == 0 || !control.FieldValueCopy.Last().IsExtra)
                {
                    control.FieldValueCopy.Add(new Model.LFFieldValueModel() { IsExtra = true });
                }
            }

        }

        static void OnFieldValueMappingPropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Working list that includes the trailing extra row; this control publishes only its rows
        /// with IsExtra false to FieldValue.
        /// </summary>
        public ObservableCollection<Model.LFFieldValueModel> FieldValueCopy
        {
            get
            {
                if (_fieldValueInternal == null)
                {
                    _fieldValueInternal = new ObservableCollection<Model.LFFieldValueModel>();
                }
                return _fieldValueInternal;
            }
            set
            {
                _fieldValueInternal = value;
            }
        }

        /// <summary>
        /// The clicked button's DataContext is taken as the row to remove. The remaining non-extra
        /// rows are then written back as a new collection instance.
        /// </summary>
        private void DeleteTempBtn_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = sender as Button;
            if (dataContext != null)
            {
                var fieldVal = dataContext.DataContext as Model.LFFieldValueModel;
                if (fieldVal != null)
                {
                    FieldValueCopy.Remove(fieldVal);
                    FieldValue = new ObservableCollection<Model.LFFieldValueModel>(_fieldValueInternal.Where(x => !x.IsExtra).ToList());
                }
            }
        }

        /// <summary>
        /// Both commit points, a binding writing back to its source and a drop-down closing, run
        /// the same promotion logic.
        /// </summary>
        private void TemplateFieldMultiBox_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ProcessExtraFieldValue();
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            ProcessExtraFieldValue();
        }

        /// <summary>
        /// If the trailing extra row now has a Value, it becomes a regular row and a new extra row
        /// is appended: [A, extra(B)] becomes [A, B, extra] and FieldValue becomes [A, B]. The copy
        /// must already hold at least one row.
        /// </summary>
        private void ProcessExtraFieldValue()
        {
            var lastFieldVal = _fieldValueInternal?.Last();
            if (lastFieldVal?.Value != null)
            {
                _fieldValueInternal.Last().IsExtra = false;
                _fieldValueInternal.Add(new Model.LFFieldValueModel() { IsExtra = true });
            }

            // Published even when nothing was promoted, so edits to existing rows reach FieldValue
            // as a new collection instance.
            FieldValue = new ObservableCollection<Model.LFFieldValueModel>(_fieldValueInternal.Where(x => !x.IsExtra).ToList());
        }
    }
}
