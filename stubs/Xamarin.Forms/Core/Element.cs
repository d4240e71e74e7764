// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// The element tree without drawing: Element (Parent, logical children, BindingContext inheritance),
// VisualElement (state, size from a plain fill-the-parent layout, focus, animations that jump to their end) and View.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Element : BindableObject
    {
        public static readonly BindableProperty ClassIdProperty =
            BindableProperty.Create("ClassId", typeof(string), typeof(Element), null);

        Element parent;

        public string ClassId
        {
            get { return (string)GetValue(ClassIdProperty); }
            set { SetValue(ClassIdProperty, value); }
        }

        public string AutomationId { get; set; }
        public string StyleId { get; set; }

        public Element Parent
        {
            get { return parent; }
            set
            {
                if (parent == value)
                    return;
                OnPropertyChanging(nameof(Parent));
                parent = value;
                if (parent != null)
                    SetInheritedBindingContext(this, parent.BindingContext);
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>The elements below this one in the tree (content, children, cells...), for the host to walk.</summary>
        public virtual IEnumerable<Element> LogicalChildren
        {
            get { return Enumerable.Empty<Element>(); }
        }

        protected virtual void OnParentSet()
        {
        }

        internal override void PropagateBindingContext()
        {
            foreach (var child in LogicalChildren.ToList())
                SetInheritedBindingContext(child, BindingContext);
        }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused)
        {
            VisualElement = visualElement;
            IsFocused = isFocused;
        }

        public VisualElement VisualElement { get; private set; }
        public bool IsFocused { get; private set; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create("Opacity", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1d,
            propertyChanged: (b, o, n) => ((VisualElement)b).RequestChanged());
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1d,
            propertyChanged: (b, o, n) => ((VisualElement)b).RequestChanged());
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create("MinimumWidthRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create("MinimumHeightRequest", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty XProperty = BindableProperty.Create("X", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.Create("Y", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create("TranslationX", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create("TranslationY", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty RotationProperty = BindableProperty.Create("Rotation", typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty AnchorXProperty = BindableProperty.Create("AnchorX", typeof(double), typeof(VisualElement), 0.5d);
        public static readonly BindableProperty AnchorYProperty = BindableProperty.Create("AnchorY", typeof(double), typeof(VisualElement), 0.5d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create("InputTransparent", typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create("IsFocused", typeof(bool), typeof(VisualElement), false);

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public double WidthRequest { get { return (double)GetValue(WidthRequestProperty); } set { SetValue(WidthRequestProperty, value); } }
        public double HeightRequest { get { return (double)GetValue(HeightRequestProperty); } set { SetValue(HeightRequestProperty, value); } }
        public double MinimumWidthRequest { get { return (double)GetValue(MinimumWidthRequestProperty); } set { SetValue(MinimumWidthRequestProperty, value); } }
        public double MinimumHeightRequest { get { return (double)GetValue(MinimumHeightRequestProperty); } set { SetValue(MinimumHeightRequestProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } private set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } private set { SetValue(HeightProperty, value); } }
        public double X { get { return (double)GetValue(XProperty); } private set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } private set { SetValue(YProperty, value); } }
        public double TranslationX { get { return (double)GetValue(TranslationXProperty); } set { SetValue(TranslationXProperty, value); } }
        public double TranslationY { get { return (double)GetValue(TranslationYProperty); } set { SetValue(TranslationYProperty, value); } }
        public double Scale { get { return (double)GetValue(ScaleProperty); } set { SetValue(ScaleProperty, value); } }
        public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }
        public double AnchorX { get { return (double)GetValue(AnchorXProperty); } set { SetValue(AnchorXProperty, value); } }
        public double AnchorY { get { return (double)GetValue(AnchorYProperty); } set { SetValue(AnchorYProperty, value); } }
        public bool InputTransparent { get { return (bool)GetValue(InputTransparentProperty); } set { SetValue(InputTransparentProperty, value); } }
        public bool IsFocused { get { return (bool)GetValue(IsFocusedProperty); } private set { SetValue(IsFocusedProperty, value); } }

        INavigation navigation;

        /// <summary>Navigation of the NavigationPage this element sits in (or is); modal calls go to the Application.</summary>
        public INavigation Navigation
        {
            get { return navigation ?? (navigation = new NavigationProxy(this)); }
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public bool Focus()
        {
            if (IsFocused)
                return true;
            // a hidden picker still opens its dialog on a phone; a hidden entry takes no focus
            if (!IsEnabled || !IsVisible && !(this is Picker || this is DatePicker || this is TimePicker))
                return false;
            IsFocused = true;
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        public void Unfocus()
        {
            if (!IsFocused)
                return;
            IsFocused = false;
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Gives the element its place; there is no drawing, only the sizes the code reads.</summary>
        public void Layout(Rectangle bounds)
        {
            bool sizeChanged = bounds.Width != Width || bounds.Height != Height;
            X = bounds.X;
            Y = bounds.Y;
            Width = bounds.Width;
            Height = bounds.Height;
            if (sizeChanged)
            {
                OnSizeAllocated(Width, Height);
                SizeChanged?.Invoke(this, EventArgs.Empty);
                foreach (var child in LogicalChildren.OfType<VisualElement>().ToList())
                    ArrangeChild(child);
            }
        }

        protected virtual void OnSizeAllocated(double width, double height)
        {
        }

        protected virtual void InvalidateMeasure()
        {
            RequestChanged();
        }

        internal virtual Thickness ChildInset
        {
            get { return default(Thickness); }
        }

        /// <summary>A child fills this element's content area, minus its margin, unless it asks for a size.</summary>
        internal void ArrangeChild(VisualElement child)
        {
            if (Width < 0 || Height < 0)
                return;
            var inset = ChildInset;
            var margin = child is View ? ((View)child).Margin : default(Thickness);
            // HorizontalOptions, VerticalOptions and the minimum size requests are not read here,
            // so a child with no size request always fills the content area less its margin.
            // Xamarin.Forms sizes and places a child by its options and its measured size.
            double w = child.WidthRequest >= 0 ? child.WidthRequest : Math.Max(0, Width - inset.HorizontalThickness - margin.HorizontalThickness);
            double h = child.HeightRequest >= 0 ? child.HeightRequest : Math.Max(0, Height - inset.VerticalThickness - margin.VerticalThickness);
            child.Layout(new Rectangle(inset.Left + margin.Left, inset.Top + margin.Top, w, h));
        }

        void RequestChanged()
        {
            var p = Parent as VisualElement;
            if (p != null)
                p.ArrangeChild(this);
        }

        internal void ChildAdded(Element child)
        {
            // a view added to another layout leaves the one that held it, as on a phone
            if (child.Parent is Layout old && old != this && child is View view)
                old.ChildViews?.Remove(view);
            child.Parent = this;
            var v = child as VisualElement;
            if (v != null)
                ArrangeChild(v);
        }

        internal void ChildRemoved(Element child)
        {
            if (child.Parent == this)
                child.Parent = null;
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ElementCollection<IGestureRecognizer> gestureRecognizers;

        public View()
        {
            gestureRecognizers = new ElementCollection<IGestureRecognizer>(this);
        }

        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public LayoutOptions HorizontalOptions { get { return (LayoutOptions)GetValue(HorizontalOptionsProperty); } set { SetValue(HorizontalOptionsProperty, value); } }
        public LayoutOptions VerticalOptions { get { return (LayoutOptions)GetValue(VerticalOptionsProperty); } set { SetValue(VerticalOptionsProperty, value); } }

        public IList<IGestureRecognizer> GestureRecognizers
        {
            get { return gestureRecognizers; }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return gestureRecognizers.OfType<Element>(); }
        }
    }

    /// <summary>A list whose items (when they are elements) get the owner as Parent, and so its BindingContext.</summary>
    internal class ElementCollection<T> : Collection<T>
    {
        readonly VisualElement owner;

        public ElementCollection(VisualElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            // a layout holds a view once: adding one it holds leaves it where it is
            if (Contains(item))
                return;
            base.InsertItem(index, item);
            var e = item as Element;
            if (e != null)
                owner.ChildAdded(e);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index] as Element;
            base.SetItem(index, item);
            if (old != null)
                owner.ChildRemoved(old);
            var e = item as Element;
            if (e != null)
                owner.ChildAdded(e);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index] as Element;
            base.RemoveItem(index);
            if (old != null)
                owner.ChildRemoved(old);
        }

        protected override void ClearItems()
        {
            var old = this.OfType<Element>().ToList();
            base.ClearItems();
            foreach (var e in old)
                owner.ChildRemoved(e);
        }

        internal void Move(int oldIndex, int newIndex)
        {
            var item = Items[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
        }
    }

    /// <summary>Animations finish at once, so an easing is only a name.</summary>
    public sealed class Easing
    {
        Easing()
        {
        }

        public static readonly Easing Linear = new Easing();
        public static readonly Easing CubicIn = new Easing();
        public static readonly Easing CubicOut = new Easing();
        public static readonly Easing CubicInOut = new Easing();
        public static readonly Easing BounceOut = new Easing();
    }

    /// <summary>Animations finish at once: the property takes its end value and the task is complete (false: not cancelled).</summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// Each animation method below ignores length and easing: the property takes its end value
        /// before the method returns, and the task it returns is already complete and yields false.
        /// Xamarin.Forms instead moves the value over length milliseconds and completes the task
        /// when the animation ends.
        /// </summary>
        static readonly Task<bool> Done = Task.FromResult(false);

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Done;
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Done;
        }

        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null)
        {
            view.Scale = scale;
            return Done;
        }

        public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null)
        {
            view.Scale += dscale;
            return Done;
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Done;
        }
    }

    /// <summary>An animation of one value; like the others it finishes at once: Commit hands the callback the end value.</summary>
    public class Animation
    {
        readonly Action<double> callback;
        readonly double end;

        public Animation(Action<double> callback, double start = 0, double end = 1)
        {
            this.callback = callback;
            this.end = end;
        }

        /// <summary>
        /// Commit ignores name, rate and length, and the start value is never passed on: the
        /// callback runs once, synchronously, with end. Xamarin.Forms instead calls the callback
        /// with values stepping from start to end over length milliseconds.
        /// </summary>
        public void Commit(VisualElement owner, string name, uint rate = 16, uint length = 250)
        {
            callback?.Invoke(end);
        }
    }
}
