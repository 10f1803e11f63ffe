// Stand-in for Xceed's WPF toolkit (Extended.Wpf.Toolkit), which NuGet does not serve here:
// the ShortUpDown, IntegerUpDown and SingleUpDown controls with the members that T38A uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// A text box that holds a nullable Value kept within Minimum and Maximum, shows it with
    /// FormatString, takes typed text on Enter or when it loses focus, and steps by Increment
    /// with the arrow keys. ValueChanged is raised at once, and only when Value changes.
    /// </summary>
    public class NumericUpDown<T> : TextBox where T : struct, IComparable<T>, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(NumericUpDown<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(NumericUpDown<T>),
            new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(NumericUpDown<T>),
            new PropertyMetadata(default(T), OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(T), typeof(NumericUpDown<T>));

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(NumericUpDown<T>),
            new PropertyMetadata(string.Empty, (d, e) => ((NumericUpDown<T>)d).ShowValue()));

        /// <summary>
        /// This stub uses a plain CLR event raised on this control only, whereas Xceed's
        /// ValueChanged is a routed event that bubbles and can be handled on a parent element.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        protected NumericUpDown(T minimum, T maximum, T increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// The Up and Down keys are the only way to step the value here, as this stub has no
        /// spinner buttons, unlike Xceed's control.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                double step = Convert.ToDouble(Increment) * (e.Key == Key.Up ? 1 : -1);
                double current = Value.HasValue ? Convert.ToDouble(Value.Value) : 0;
                Value = (T)Convert.ChangeType(current + step, typeof(T), CultureInfo.InvariantCulture);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                TakeText();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            TakeText();
            base.OnLostKeyboardFocus(e);
        }

        private void TakeText()
        {
            try
            {
                Value = (T)Convert.ChangeType(Text, typeof(T), CultureInfo.CurrentCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                // Text that is no number of this type gives way to the value.
            }

            ShowValue();
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            NumericUpDown<T> upDown = (NumericUpDown<T>)d;
            T? value = (T?)baseValue;
            if (value.HasValue && value.Value.CompareTo(upDown.Minimum) < 0)
            {
                return upDown.Minimum;
            }

            if (value.HasValue && value.Value.CompareTo(upDown.Maximum) > 0)
            {
                return upDown.Maximum;
            }

            return value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericUpDown<T> upDown = (NumericUpDown<T>)d;
            upDown.ShowValue();
            if (upDown.ValueChanged != null)
            {
                upDown.ValueChanged(upDown, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
            }
        }
    }

    public class ShortUpDown : NumericUpDown<short>
    {
        public ShortUpDown()
            : base(short.MinValue, short.MaxValue, 1)
        {
        }
    }

    public class IntegerUpDown : NumericUpDown<int>
    {
        public IntegerUpDown()
            : base(int.MinValue, int.MaxValue, 1)
        {
        }
    }

    public class SingleUpDown : NumericUpDown<float>
    {
        public SingleUpDown()
            : base(float.MinValue, float.MaxValue, 1f)
        {
        }
    }
}
