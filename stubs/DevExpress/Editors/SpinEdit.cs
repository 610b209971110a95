// Stands in for DevExpress.Xpf.Editors' SpinEdit: a WPF TextBox for a decimal number, stepped by 1
// with the Up and Down keys, the mouse wheel and the spin buttons of its template, kept between
// MinValue and MaxValue, and shown through DisplayFormatString while it does not have the focus.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Editors.Validation;
using WpfValidation = System.Windows.Controls.Validation;

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Keeps a decimal Value and an object EditValue in step through the _syncing flag, so that
    /// setting either one updates the other without looping. Typed text is taken through Commit
    /// when focus leaves, when Enter is pressed and before each spin. Rejected text is marked on
    /// the bound value through WPF validation. Unlike the DevExpress SpinEdit, which is built on
    /// its ButtonEdit editor, this stub is a plain WPF TextBox. Its spin buttons exist only if a
    /// template names PART_SpinUp and PART_SpinDown.
    /// </summary>
    public class SpinEdit : TextBox
    {
        public static readonly DependencyProperty EditValueProperty =
            DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(SpinEdit),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).OnEditValueChanged(e.NewValue)));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(SpinEdit),
                new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SpinEdit)d).OnValueChanged((decimal)e.NewValue)));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(nameof(MinValue), typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(nameof(MaxValue), typeof(decimal?), typeof(SpinEdit), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplayFormatStringProperty =
            DependencyProperty.Register(nameof(DisplayFormatString), typeof(string), typeof(SpinEdit), new PropertyMetadata(null, (d, e) => ((SpinEdit)d).ShowValue()));

        public static readonly DependencyProperty AllowNullInputProperty =
            DependencyProperty.Register(nameof(AllowNullInput), typeof(bool), typeof(SpinEdit), new PropertyMetadata(false));

        public static readonly DependencyProperty AllowDefaultButtonProperty =
            DependencyProperty.Register(nameof(AllowDefaultButton), typeof(bool), typeof(SpinEdit), new PropertyMetadata(true));

        private static readonly DependencyPropertyKey IsValidPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsValid), typeof(bool), typeof(SpinEdit), new PropertyMetadata(true));

        public static readonly DependencyProperty IsValidProperty = IsValidPropertyKey.DependencyProperty;

        private bool _syncing;
        private ButtonBase? _up;
        private ButtonBase? _down;

        static SpinEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinEdit), new FrameworkPropertyMetadata(typeof(SpinEdit)));
        }

        public SpinEdit()
        {
            Loaded += (_, _) => OnLoadedInternal();
        }

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public decimal Value
        {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal? MinValue
        {
            get => (decimal?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public decimal? MaxValue
        {
            get => (decimal?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public string DisplayFormatString
        {
            get => (string)GetValue(DisplayFormatStringProperty);
            set => SetValue(DisplayFormatStringProperty, value);
        }

        public bool AllowNullInput
        {
            get => (bool)GetValue(AllowNullInputProperty);
            set => SetValue(AllowNullInputProperty, value);
        }

        public bool AllowDefaultButton
        {
            get => (bool)GetValue(AllowDefaultButtonProperty);
            set => SetValue(AllowDefaultButtonProperty, value);
        }

        public bool IsValid => (bool)GetValue(IsValidProperty);

        public InvalidValueBehavior InvalidValueBehavior { get; set; } = InvalidValueBehavior.WaitForValidValue;

        /// <summary>Runs each time the editor is loaded.</summary>
        protected virtual void OnLoadedInternal()
        {
            ShowValue();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_up != null) _up.Click -= SpinUpClick;
            if (_down != null) _down.Click -= SpinDownClick;
            _up = GetTemplateChild("PART_SpinUp") as ButtonBase;
            _down = GetTemplateChild("PART_SpinDown") as ButtonBase;
            if (_up != null) _up.Click += SpinUpClick;
            if (_down != null) _down.Click += SpinDownClick;
        }

        private void SpinUpClick(object sender, RoutedEventArgs e) => Spin(1);

        private void SpinDownClick(object sender, RoutedEventArgs e) => Spin(-1);

        /// <summary>Takes the typed text first, then steps; the result stays within the limits.</summary>
        private void Spin(int steps)
        {
            if (IsReadOnly)
                return;
            if (!Commit())
                return;
            decimal current = EditValue == null ? (MinValue ?? 0m) : Value;
            // Each spin moves by exactly one. This stub has no Increment property, unlike the
            // DevExpress SpinEdit, whose Increment sets the step size. For example, with Value 5
            // and MaxValue 5, pressing Up gives 6, which Clamp brings back to 5.
            SetValueFromEditor(Clamp(current + steps));
            ShowValue();
            SelectAll();
        }

        private decimal Clamp(decimal v)
        {
            if (MinValue is decimal min && v < min) v = min;
            if (MaxValue is decimal max && v > max) v = max;
            return v;
        }

        private void OnEditValueChanged(object newValue)
        {
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                if (newValue != null && newValue is not DBNull)
                    Value = Convert.ToDecimal(newValue, CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
            {
            }
            finally
            {
                _syncing = false;
            }
            SetIsValid(true, null);
            ShowValue();
        }

        private void OnValueChanged(decimal newValue)
        {
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                EditValue = newValue;
            }
            finally
            {
                _syncing = false;
            }
            ShowValue();
        }

        private void SetValueFromEditor(decimal? v)
        {
            _syncing = true;
            try
            {
                if (v is decimal d)
                    Value = d;
                EditValue = v;
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>
        /// Shows the value: plain while the editor has the focus, formatted otherwise. A
        /// DisplayFormatString holding "{0" is a composite format ("{0:#}%"), anything else a
        /// number format ("N2").
        /// </summary>
        private void ShowValue()
        {
            if (!IsValid)
                return;
            string text;
            if (EditValue == null)
                text = string.Empty;
            else if (IsKeyboardFocusWithin || string.IsNullOrEmpty(DisplayFormatString))
                text = Value.ToString(CultureInfo.CurrentCulture);
            else if (DisplayFormatString.Contains("{0"))
                text = string.Format(CultureInfo.CurrentCulture, DisplayFormatString, Value);
            else
                text = Value.ToString(DisplayFormatString, CultureInfo.CurrentCulture);
            if (Text != text)
                Text = text;
        }

        /// <summary>
        /// Takes the typed text as the value. Empty text gives null when AllowNullInput is set and
        /// otherwise restores the last value; text that is not a number, or a number beyond the
        /// limits, marks the editor invalid and is not taken.
        /// </summary>
        private bool Commit()
        {
            string text = Text.Trim();
            if (text.Length == 0)
            {
                if (AllowNullInput)
                    SetValueFromEditor(null);
                SetIsValid(true, null);
                ShowValue();
                return true;
            }

            if (!decimal.TryParse(StripFormat(text), NumberStyles.Number, CultureInfo.CurrentCulture, out decimal parsed))
            {
                SetIsValid(false, "The value is not a number.");
                return false;
            }

            if ((MinValue is decimal min && parsed < min) || (MaxValue is decimal max && parsed > max))
            {
                SetIsValid(false, RangeMessage());
                return false;
            }

            SetIsValid(true, null);
            SetValueFromEditor(parsed);
            return true;
        }

        /// <summary>Drops the literal text that DisplayFormatString adds around the number ("40%" gives "40").</summary>
        private string StripFormat(string text)
        {
            int start = 0, end = text.Length;
            while (start < end && !(char.IsDigit(text[start]) || text[start] is '-' or '+' or '.' or ','))
                start++;
            while (end > start && !(char.IsDigit(text[end - 1]) || text[end - 1] is '.' or ','))
                end--;
            return text.Substring(start, end - start);
        }

        private string RangeMessage()
        {
            if (MinValue != null && MaxValue != null)
                return string.Format(CultureInfo.CurrentCulture, "Value must be between {0} and {1}.", MinValue, MaxValue);
            return MinValue != null
                ? string.Format(CultureInfo.CurrentCulture, "Value must be greater than or equal to {0}.", MinValue)
                : string.Format(CultureInfo.CurrentCulture, "Value must be less than or equal to {0}.", MaxValue);
        }

        /// <summary>The state is mirrored into WPF validation on the bound value, for error templates and tooltips.</summary>
        private void SetIsValid(bool valid, string? error)
        {
            SetValue(IsValidPropertyKey, valid);
            BindingExpressionBase? binding = GetBindingExpression(EditValueProperty) ?? GetBindingExpression(ValueProperty);
            if (binding == null)
                return;
            if (valid)
                WpfValidation.ClearInvalid(binding);
            else
                WpfValidation.MarkInvalid(binding, new ValidationError(new ExceptionValidationRule(), binding, error, null));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewLostKeyboardFocus(e);
            if (e.NewFocus is System.Windows.Media.Visual v && IsAncestorOf(v))
                return;
            if (!Commit() && InvalidValueBehavior == InvalidValueBehavior.WaitForValidValue)
                e.Handled = true;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            ShowValue();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    Spin(1);
                    e.Handled = true;
                    break;
                case Key.Down:
                    Spin(-1);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (Commit())
                        ShowValue();
                    break;
                case Key.Escape:
                    SetIsValid(true, null);
                    ShowValue();
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin && e.Delta != 0)
            {
                Spin(e.Delta > 0 ? 1 : -1);
                e.Handled = true;
            }
        }
    }
}
