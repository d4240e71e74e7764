// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Simple bindings: a dotted property path read from the source (or the BindingContext),
// refreshed on INotifyPropertyChanged, written back for TwoWay/OneWayToSource; and Command.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime,
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }

        internal abstract void Apply(BindableObject target, BindableProperty property);
        internal abstract void Unapply();
        /// <summary>Passes a value set on the target back to the source; false when the binding does not carry values back.</summary>
        internal abstract bool UpdateSource(BindableObject target, BindableProperty property, object value);
    }

    public sealed class Binding : BindingBase
    {
        BindableObject target;
        BindableProperty targetProperty;
        readonly List<INotifyPropertyChanged> observed = new List<INotifyPropertyChanged>();

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null,
            object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }

        BindingMode EffectiveMode
        {
            get { return Mode == BindingMode.Default ? targetProperty.DefaultBindingMode : Mode; }
        }

        /// <summary>
        /// The path is split only on dots, so an indexer part such as Items[0], which Xamarin.Forms
        /// resolves, matches no member in ReadMember. That gives null, and the target then gets its
        /// property default, or null for a reference type.
        /// </summary>
        string[] Parts
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Path) || Path.Trim() == ".")
                    return new string[0];
                return Path.Trim().Split('.');
            }
        }

        object SourceObject
        {
            get { return Source ?? target.BindingContext; }
        }

        internal override void Apply(BindableObject target, BindableProperty property)
        {
            Unapply();
            this.target = target;
            targetProperty = property;
            var mode = EffectiveMode;
            if (mode == BindingMode.OneWayToSource)
            {
                UpdateSource(target, property, target.GetValue(property));
                return;
            }
            if (mode != BindingMode.OneTime)
                Observe();
            PushToTarget();
        }

        internal override void Unapply()
        {
            foreach (var o in observed)
                o.PropertyChanged -= OnSourceChanged;
            observed.Clear();
        }

        void Observe()
        {
            object current = SourceObject;
            foreach (var part in Parts)
            {
                if (current == null)
                    break;
                var npc = current as INotifyPropertyChanged;
                if (npc != null)
                {
                    npc.PropertyChanged += OnSourceChanged;
                    observed.Add(npc);
                }
                current = ReadMember(current, part);
            }
        }

        /// <summary>
        /// Any PropertyChanged from an observed object re-reads the whole path here, whatever
        /// property name it carries. Xamarin.Forms reacts only to the name of the watched part or
        /// an empty name, so a converter here can run more often.
        /// </summary>
        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (target == null)
                return;
            Unapply();
            Observe();
            PushToTarget();
        }

        /// <summary>Without a source the target keeps its value; a null on the way gives the property's default.</summary>
        void PushToTarget()
        {
            object value = SourceObject;
            if (value == null)
                return;
            foreach (var part in Parts)
            {
                if (value == null)
                    break;
                value = ReadMember(value, part);
            }
            if (Converter != null)
                value = Converter.Convert(value, targetProperty.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (StringFormat != null && value != null)
                value = string.Format(StringFormat, value);
            target.SetValueFromBinding(targetProperty, ConvertTo(value, targetProperty.ReturnType, targetProperty.DefaultValue));
        }

        internal override bool UpdateSource(BindableObject target, BindableProperty property, object value)
        {
            var mode = EffectiveMode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
                return false;
            var parts = Parts;
            if (parts.Length == 0)
                return true;
            object owner = SourceObject;
            for (int i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = ReadMember(owner, parts[i]);
            if (owner == null)
                return true;
            var prop = owner.GetType().GetProperty(parts[parts.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (prop == null || !prop.CanWrite)
                return true;
            if (Converter != null)
                value = Converter.ConvertBack(value, prop.PropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
            prop.SetValue(owner, ConvertTo(value, prop.PropertyType, null));
            return true;
        }

        /// <summary>
        /// Public fields are read here as a fallback. Xamarin.Forms binding paths resolve
        /// properties only.
        /// </summary>
        static object ReadMember(object obj, string name)
        {
            var type = obj.GetType();
            var prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.GetIndexParameters().Length == 0)
                return prop.GetValue(obj);
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
                return field.GetValue(obj);
            return null;
        }

        internal static object ConvertTo(object value, Type type, object fallback)
        {
            if (value == null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? (fallback ?? Activator.CreateInstance(type)) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var valueType = value.GetType();
            foreach (var owner in new[] { type, valueType })
            {
                foreach (var m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && m.ReturnType == type)
                    {
                        var ps = m.GetParameters();
                        if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(valueType))
                            return m.Invoke(null, new[] { value });
                    }
                }
            }
            if (type == typeof(string))
                return value.ToString();
            try
            {
                var target = Nullable.GetUnderlyingType(type) ?? type;
                if (target.IsEnum)
                    return Enum.Parse(target, value.ToString());
                return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }

    public sealed class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public Command(Action execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = o => execute();
        }

        public Command(Action<object> execute)
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            this.execute = execute;
        }

        public Command(Action execute, Func<bool> canExecute) : this(execute)
        {
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
            this.canExecute = o => canExecute();
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Nothing in this stub raises CanExecuteChanged. The Xamarin.Forms Command raises it from
        /// its ChangeCanExecute method.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
