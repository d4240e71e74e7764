// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Picker, DatePicker and TimePicker: the host picks by setting SelectedIndex, Date or Time;
// the change events fire as on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Xamarin.Forms
{
    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1,
            BindingMode.TwoWay, coerceValue: (b, v) => ((Picker)b).ClampIndex((int)v),
            propertyChanged: (b, o, n) => ((Picker)b).OnSelectedIndexChanged());

        readonly ObservableCollection<string> items = new ObservableCollection<string>();
        IList itemsSource;
        BindingBase itemDisplayBinding;
        object selectedItem;

        public Picker()
        {
            items.CollectionChanged += (s, e) =>
            {
                int i = ClampIndex(SelectedIndex);
                if (i != SelectedIndex)
                    SelectedIndex = i;
                else
                    selectedItem = ItemAt(i);
            };
        }

        /// <summary>
        /// Items stays writable here while ItemsSource is set, whereas Xamarin.Forms locks Items
        /// then and throws on any change to it.
        /// </summary>
        public IList<string> Items
        {
            get { return items; }
        }

        /// <summary>Objects to pick from; Items then shows each one through ItemDisplayBinding (or its ToString).</summary>
        public IList ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                FillItems();
                SelectedIndex = -1;
            }
        }

        public BindingBase ItemDisplayBinding
        {
            get { return itemDisplayBinding; }
            set
            {
                itemDisplayBinding = value;
                if (itemsSource != null)
                    FillItems();
            }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value == null)
                {
                    SelectedIndex = -1;
                    return;
                }
                SelectedIndex = itemsSource != null ? itemsSource.IndexOf(value) : items.IndexOf(value as string);
            }
        }

        public string Title { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;
        public string FontFamily { get; set; }

        public event EventHandler SelectedIndexChanged;

        int ClampIndex(int index)
        {
            return Math.Max(-1, Math.Min(index, items.Count - 1));
        }

        void OnSelectedIndexChanged()
        {
            int i = SelectedIndex;
            selectedItem = ItemAt(i);
            OnPropertyChanged(nameof(SelectedItem));
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void FillItems()
        {
            items.Clear();
            if (itemsSource != null)
                foreach (var item in itemsSource)
                    items.Add(DisplayOf(item));
        }

        object ItemAt(int i)
        {
            if (i < 0)
                return null;
            return itemsSource != null && i < itemsSource.Count ? itemsSource[i] : items[i];
        }

        string DisplayOf(object item)
        {
            // Only the binding's Path is followed here, by public property or field names, and its
            // Converter and StringFormat are ignored, unlike Xamarin.Forms, which applies the
            // whole binding.
            var binding = ItemDisplayBinding as Binding;
            object value = item;
            if (binding != null && !string.IsNullOrEmpty(binding.Path))
            {
                foreach (var part in binding.Path.Split('.'))
                {
                    if (value == null)
                        break;
                    var prop = value.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
                    var field = prop == null ? value.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance) : null;
                    value = prop != null ? prop.GetValue(value) : field != null ? field.GetValue(value) : null;
                }
            }
            return value?.ToString() ?? "";
        }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime OldDate { get; private set; }
        public DateTime NewDate { get; private set; }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), null,
            BindingMode.TwoWay, coerceValue: (b, v) => ((DatePicker)b).ClampDate(((DateTime)v).Date),
            propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);

        public DateTime Date
        {
            get { return (DateTime)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        DateTime minimumDate = new DateTime(1900, 1, 1), maximumDate = new DateTime(2100, 12, 31);

        // as in Xamarin.Forms, a new minimum or maximum brings Date within it
        public DateTime MinimumDate { get { return minimumDate; } set { minimumDate = value.Date; Date = Date; } }
        public DateTime MaximumDate { get { return maximumDate; } set { maximumDate = value.Date; Date = Date; } }
        public string Format { get; set; } = "d";
        public Color TextColor { get; set; } = Color.Default;
        public double FontSize { get; set; } = 14.0;

        public event EventHandler<DateChangedEventArgs> DateSelected;

        DateTime ClampDate(DateTime date)
        {
            if (date < MinimumDate)
                return MinimumDate;
            if (date > MaximumDate)
                return MaximumDate;
            return date;
        }
    }

    public class TimePicker : View
    {
        /// <summary>
        /// There is no range check here: Xamarin.Forms refuses a Time that is negative or a full
        /// day or more, while this stub stores any TimeSpan.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(TimePicker), TimeSpan.Zero, BindingMode.TwoWay);

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        public string Format { get; set; } = "t";
        public double FontSize { get; set; } = 14.0;
    }
}
