// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Small controls: Switch, Slider, ActivityIndicator and BoxView hold their values and raise their
// change events; the host toggles a switch or moves a slider by setting IsToggled or Value.
using System;

namespace Xamarin.Forms
{
    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double OldValue { get; private set; }
        public double NewValue { get; private set; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false,
            BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

        public bool IsToggled
        {
            get { return (bool)GetValue(IsToggledProperty); }
            set { SetValue(IsToggledProperty, value); }
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class Slider : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0d,
            BindingMode.TwoWay, coerceValue: (b, v) => ((Slider)b).Clamp((double)v),
            propertyChanged: (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));

        double minimum;
        double maximum = 1;

        /// <summary>
        /// Minimum and Maximum are plain fields in this stub, not bindable properties, and nothing
        /// checks that Minimum stays below Maximum. Xamarin.Forms rejects such a value with an
        /// ArgumentException.
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                Value = Value;
            }
        }

        public double Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                Value = Value;
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Color MinimumTrackColor { get; set; } = Color.Default;
        public Color MaximumTrackColor { get; set; } = Color.Default;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        double Clamp(double value)
        {
            return Math.Min(Math.Max(value, minimum), maximum);
        }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(ActivityIndicator), false);

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        /// <summary>
        /// Color is a plain property in this stub, so it cannot be bound or set through SetValue.
        /// In Xamarin.Forms it is backed by a ColorProperty.
        /// </summary>
        public Color Color { get; set; } = Color.Default;
    }

    public class BoxView : View
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(BoxView), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public Color Color { get; set; } = Color.Default;
    }
}
