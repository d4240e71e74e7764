// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Layouts as plain containers: children lists that set Parent and pass on the BindingContext,
// content views, scroll views with a remembered scroll position, frames, stacks and grids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create("IsClippedToBounds", typeof(bool), typeof(Layout), false);

        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public bool IsClippedToBounds { get { return (bool)GetValue(IsClippedToBoundsProperty); } set { SetValue(IsClippedToBoundsProperty, value); } }

        internal override Thickness ChildInset
        {
            get { return Padding; }
        }

        internal virtual ElementCollection<View> ChildViews
        {
            get { return null; }
        }

        /// <summary>Moves the child to the back (first in the list).</summary>
        public void LowerChild(View view)
        {
            var list = ChildViews;
            int index = list == null ? -1 : list.IndexOf(view);
            if (index > 0)
                list.Move(index, 0);
        }

        /// <summary>Moves the child to the front (last in the list).</summary>
        public void RaiseChild(View view)
        {
            var list = ChildViews;
            int index = list == null ? -1 : list.IndexOf(view);
            if (index >= 0 && index < list.Count - 1)
                list.Move(index, list.Count - 1);
        }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> children;

        protected Layout()
        {
            children = new ElementCollection<T>(this);
        }

        public IList<T> Children
        {
            get { return children; }
        }

        internal ElementCollection<T> InternalChildren
        {
            get { return children; }
        }

        internal override ElementCollection<View> ChildViews
        {
            // For a Layout<T> whose T is not View itself this cast gives null, because generic
            // classes are not covariant, so LowerChild and RaiseChild leave such a layout
            // unchanged; Xamarin.Forms reorders the children of any layout.
            get { return children as ElementCollection<View>; }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return children.Cast<Element>().Concat(base.LogicalChildren); }
        }
    }

    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ContentView)b;
                if (o != null)
                    self.ChildRemoved((View)o);
                if (n != null)
                    self.ChildAdded((View)n);
            });

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                // a content taken into another layout is shown there, not here
                var c = Content;
                return c == null || c.Parent != this ? base.LogicalChildren : new Element[] { c }.Concat(base.LogicalChildren);
            }
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create("HasShadow", typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(float), typeof(Frame), -1f);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(Frame), Color.Default);

        public Frame()
        {
            Padding = new Thickness(20);
        }

        public bool HasShadow { get { return (bool)GetValue(HasShadowProperty); } set { SetValue(HasShadowProperty, value); } }
        public float CornerRadius { get { return (float)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
        public Color BorderColor { get { return (Color)GetValue(BorderColorProperty); } set { SetValue(BorderColorProperty, value); } }
        public Color OutlineColor { get { return BorderColor; } set { BorderColor = value; } }
    }

    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both,
        Neither,
    }

    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End,
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never,
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
    }

    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) =>
            {
                var self = (ScrollView)b;
                if (o != null)
                    self.ChildRemoved((View)o);
                if (n != null)
                    self.ChildAdded((View)n);
            });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty ScrollXProperty = BindableProperty.Create("ScrollX", typeof(double), typeof(ScrollView), 0d);
        public static readonly BindableProperty ScrollYProperty = BindableProperty.Create("ScrollY", typeof(double), typeof(ScrollView), 0d);

        public View Content { get { return (View)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public ScrollOrientation Orientation { get { return (ScrollOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double ScrollX { get { return (double)GetValue(ScrollXProperty); } private set { SetValue(ScrollXProperty, value); } }
        public double ScrollY { get { return (double)GetValue(ScrollYProperty); } private set { SetValue(ScrollYProperty, value); } }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                // a content taken into another layout is shown there, not here
                var c = Content;
                return c == null || c.Parent != this ? base.LogicalChildren : new Element[] { c }.Concat(base.LogicalChildren);
            }
        }

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            // Offsets are only floored at zero and not limited by the content size, animated is
            // ignored, and Scrolled fires before an already finished task is returned; in
            // Xamarin.Forms the platform scroll view does the scrolling and reports the position.
            ScrollX = Math.Max(0, x);
            ScrollY = Math.Max(0, y);
            Scrolled?.Invoke(this, new ScrolledEventArgs(ScrollX, ScrollY));
            return Task.CompletedTask;
        }

        /// <summary>Scrolls to the element's position inside the content (as far as the plain layout knows it).</summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            double x = 0, y = 0;
            for (var e = element as VisualElement; e != null && e != this; e = e.Parent as VisualElement)
            {
                x += e.X;
                y += e.Y;
            }
            // The position argument is ignored here, so the element's summed offset is always
            // brought to the start, and with Both only the vertical offset is used; Xamarin.Forms
            // places the element according to the position.
            return ScrollToAsync(Orientation == ScrollOrientation.Horizontal ? x : 0, Orientation == ScrollOrientation.Horizontal ? 0 : y, animated);
        }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get { return (StackOrientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
        public double Spacing { get { return (double)GetValue(SpacingProperty); } set { SetValue(SpacingProperty, value); } }
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create("Height", typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create("Width", typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
    }

    public class DefinitionCollection<T> : Collection<T> where T : BindableObject
    {
        internal Grid Owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (Owner != null)
                BindableObject.SetInheritedBindingContext(item, Owner.BindingContext);
        }
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.Create("RowSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.Create("ColumnSpan", typeof(int), typeof(Grid), 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create("RowSpacing", typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create("ColumnSpacing", typeof(double), typeof(Grid), 6d);

        readonly GridChildren children;
        RowDefinitionCollection rowDefinitions;
        ColumnDefinitionCollection columnDefinitions;

        public Grid()
        {
            children = new GridChildren(InternalChildren);
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public new IGridList<View> Children
        {
            get { return children; }
        }

        public double RowSpacing { get { return (double)GetValue(RowSpacingProperty); } set { SetValue(RowSpacingProperty, value); } }
        public double ColumnSpacing { get { return (double)GetValue(ColumnSpacingProperty); } set { SetValue(ColumnSpacingProperty, value); } }

        public RowDefinitionCollection RowDefinitions
        {
            get { return rowDefinitions; }
            set
            {
                rowDefinitions = value ?? new RowDefinitionCollection();
                rowDefinitions.Owner = this;
                foreach (var d in rowDefinitions)
                    SetInheritedBindingContext(d, BindingContext);
            }
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return columnDefinitions; }
            set
            {
                columnDefinitions = value ?? new ColumnDefinitionCollection();
                columnDefinitions.Owner = this;
                foreach (var d in columnDefinitions)
                    SetInheritedBindingContext(d, BindingContext);
            }
        }

        internal override void PropagateBindingContext()
        {
            base.PropagateBindingContext();
            foreach (var d in rowDefinitions)
                SetInheritedBindingContext(d, BindingContext);
            foreach (var d in columnDefinitions)
                SetInheritedBindingContext(d, BindingContext);
        }

        public static int GetRow(BindableObject bindable) { return (int)bindable.GetValue(RowProperty); }
        public static int GetColumn(BindableObject bindable) { return (int)bindable.GetValue(ColumnProperty); }
        public static int GetRowSpan(BindableObject bindable) { return (int)bindable.GetValue(RowSpanProperty); }
        public static int GetColumnSpan(BindableObject bindable) { return (int)bindable.GetValue(ColumnSpanProperty); }
        public static void SetRow(BindableObject bindable, int value) { bindable.SetValue(RowProperty, value); }
        public static void SetColumn(BindableObject bindable, int value) { bindable.SetValue(ColumnProperty, value); }
        public static void SetRowSpan(BindableObject bindable, int value) { bindable.SetValue(RowSpanProperty, value); }
        public static void SetColumnSpan(BindableObject bindable, int value) { bindable.SetValue(ColumnSpanProperty, value); }

        public interface IGridList<T> : IList<T> where T : View
        {
            void Add(View view, int left, int top);
            void Add(View view, int left, int right, int top, int bottom);
        }

        class GridChildren : IGridList<View>
        {
            readonly ElementCollection<View> inner;

            public GridChildren(ElementCollection<View> inner)
            {
                this.inner = inner;
            }

            public void Add(View view, int left, int top)
            {
                // In Xamarin.Forms this overload also sets both spans to 1, but here any spans
                // already set on the view are kept.
                SetColumn(view, left);
                SetRow(view, top);
                inner.Add(view);
            }

            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                // Nothing is checked here, and an empty or reversed span becomes 1 (left 2, right
                // 2 gives Column 2, ColumnSpan 1), whereas Xamarin.Forms throws
                // ArgumentOutOfRangeException for a negative left or top or for right <= left or
                // bottom <= top.
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRow(view, top);
                SetRowSpan(view, Math.Max(1, bottom - top));
                inner.Add(view);
            }

            public View this[int index] { get { return inner[index]; } set { inner[index] = value; } }
            public int Count { get { return inner.Count; } }
            public bool IsReadOnly { get { return false; } }
            public void Add(View item) { inner.Add(item); }
            public void Clear() { inner.Clear(); }
            public bool Contains(View item) { return inner.Contains(item); }
            public void CopyTo(View[] array, int arrayIndex) { inner.CopyTo(array, arrayIndex); }
            public IEnumerator<View> GetEnumerator() { return inner.GetEnumerator(); }
            public int IndexOf(View item) { return inner.IndexOf(item); }
            public void Insert(int index, View item) { inner.Insert(index, item); }
            public bool Remove(View item) { return inner.Remove(item); }
            public void RemoveAt(int index) { inner.RemoveAt(index); }
            IEnumerator IEnumerable.GetEnumerator() { return inner.GetEnumerator(); }
        }
    }
}
