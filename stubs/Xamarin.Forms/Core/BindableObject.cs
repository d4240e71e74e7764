// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Bindable objects and properties: values per property, defaults, change callbacks and events,
// BindingContext that children inherit, and simple path bindings on the BindingContext.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
    public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
    public delegate object CoerceValueDelegate(BindableObject bindable, object value);
    public delegate object CreateDefaultValueDelegate(BindableObject bindable);

    public delegate void BindingPropertyChangedDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
    public delegate void BindingPropertyChangingDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
    public delegate bool ValidateValueDelegate<in TPropertyType>(BindableObject bindable, TPropertyType value);
    public delegate TPropertyType CoerceValueDelegate<TPropertyType>(BindableObject bindable, TPropertyType value);
    public delegate TPropertyType CreateDefaultValueDelegate<in TDeclarer, TPropertyType>(TDeclarer bindable);

    public sealed class BindableProperty
    {
        public string PropertyName { get; private set; }
        public Type ReturnType { get; private set; }
        public Type DeclaringType { get; private set; }
        public object DefaultValue { get; private set; }
        public BindingMode DefaultBindingMode { get; private set; }

        internal ValidateValueDelegate ValidateValue;
        internal BindingPropertyChangedDelegate PropertyChanged;
        internal BindingPropertyChangingDelegate PropertyChanging;
        internal CoerceValueDelegate CoerceValue;
        internal CreateDefaultValueDelegate DefaultValueCreator;

        BindableProperty() { }

        /// <summary>
        /// Arguments go unchecked here. Xamarin.Forms throws ArgumentNullException for a null
        /// propertyName, returnType or declaringType, and ArgumentException for a defaultValue that
        /// is not of returnType; this stub stores them as given.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty
            {
                PropertyName = propertyName,
                ReturnType = returnType,
                DeclaringType = declaringType,
                DefaultValue = defaultValue,
                DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode,
                ValidateValue = validateValue,
                PropertyChanged = propertyChanged,
                PropertyChanging = propertyChanging,
                CoerceValue = coerceValue,
                DefaultValueCreator = defaultValueCreator,
            };
        }

        public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate<TPropertyType> validateValue = null,
            BindingPropertyChangedDelegate<TPropertyType> propertyChanged = null, BindingPropertyChangingDelegate<TPropertyType> propertyChanging = null,
            CoerceValueDelegate<TPropertyType> coerceValue = null, CreateDefaultValueDelegate<TDeclarer, TPropertyType> defaultValueCreator = null)
            where TDeclarer : BindableObject
        {
            var member = getter.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("getter must be a property access", nameof(getter));
            return Create(member.Member.Name, typeof(TPropertyType), typeof(TDeclarer), defaultValue, defaultBindingMode,
                validateValue == null ? null : (ValidateValueDelegate)((b, v) => validateValue(b, (TPropertyType)v)),
                propertyChanged == null ? null : (BindingPropertyChangedDelegate)((b, o, n) => propertyChanged(b, (TPropertyType)o, (TPropertyType)n)),
                propertyChanging == null ? null : (BindingPropertyChangingDelegate)((b, o, n) => propertyChanging(b, (TPropertyType)o, (TPropertyType)n)),
                coerceValue == null ? null : (CoerceValueDelegate)((b, v) => coerceValue(b, (TPropertyType)v)),
                defaultValueCreator == null ? null : (CreateDefaultValueDelegate)(b => defaultValueCreator((TDeclarer)b)));
        }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty =
            BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null, BindingMode.OneWay, null,
                (b, o, n) => b.BindingContextPropertyChanged());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, BindingBase> bindings = new Dictionary<BindableProperty, BindingBase>();
        bool bindingContextIsInherited;
        BindableProperty updatingFromBinding;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get { return GetValue(BindingContextProperty); }
            set
            {
                bindingContextIsInherited = false;
                SetValue(BindingContextProperty, value);
            }
        }

        public object GetValue(BindableProperty property)
        {
            object value;
            if (values.TryGetValue(property, out value))
                return value;
            if (property.DefaultValueCreator != null)
            {
                value = property.DefaultValueCreator(this);
                values[property] = value;
                return value;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (value != null && !property.ReturnType.IsInstanceOfType(value))
                value = Binding.ConvertTo(value, property.ReturnType, property.DefaultValue);
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException("Value is an invalid value for " + property.PropertyName, nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);
            object old = GetValue(property);
            bool hasValue = values.ContainsKey(property);
            if (hasValue && Equals(old, value))
                return;
            if (!hasValue && Equals(old, value))
            {
                values[property] = value;
                return;
            }

            property.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(property.PropertyName);
            values[property] = value;
            property.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(property.PropertyName);

            // a value set by code writes back through a TwoWay binding and ends a OneWay one
            BindingBase binding;
            if (updatingFromBinding != property && bindings.TryGetValue(property, out binding) && !binding.UpdateSource(this, property, value))
                RemoveBinding(property);
        }

        /// <summary>
        /// A null binding is not rejected up front as in Xamarin.Forms, which throws
        /// ArgumentNullException. This stub stores it in bindings first, and only then does the
        /// Apply call on it fail.
        /// </summary>
        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            RemoveBinding(targetProperty);
            bindings[targetProperty] = binding;
            binding.Apply(this, targetProperty);
        }

        public void RemoveBinding(BindableProperty property)
        {
            BindingBase binding;
            if (bindings.TryGetValue(property, out binding))
            {
                binding.Unapply();
                bindings.Remove(property);
            }
        }

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            var previous = updatingFromBinding;
            updatingFromBinding = property;
            try
            {
                SetValue(property, value);
            }
            finally
            {
                updatingFromBinding = previous;
            }
        }

        /// <summary>Gives a child the context of its parent unless the child has its own.</summary>
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable.values.ContainsKey(BindingContextProperty) && !bindable.bindingContextIsInherited)
                return;
            bindable.bindingContextIsInherited = true;
            bindable.SetValue(BindingContextProperty, value);
        }

        void BindingContextPropertyChanged()
        {
            foreach (var pair in new List<KeyValuePair<BindableProperty, BindingBase>>(bindings))
                pair.Value.Apply(this, pair.Key);
            PropagateBindingContext();
            OnBindingContextChanged();
        }

        internal virtual void PropagateBindingContext()
        {
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, null, stringFormat));
        }

        [Obsolete("Use SetBinding with a string path.")]
        public static void SetBinding<TSource>(this BindableObject self, BindableProperty targetProperty, Expression<Func<TSource, object>> sourceProperty,
            BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
        {
            var parts = new List<string>();
            Expression e = sourceProperty.Body;
            while (e is UnaryExpression)
                e = ((UnaryExpression)e).Operand;
            for (var m = e as MemberExpression; m != null; m = m.Expression as MemberExpression)
                parts.Insert(0, m.Member.Name);
            self.SetBinding(targetProperty, new Binding(string.Join(".", parts), mode, converter, null, stringFormat));
        }
    }
}
