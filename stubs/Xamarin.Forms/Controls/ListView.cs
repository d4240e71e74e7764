// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// ListView without scrolling: RealizeCells builds one cell per item from the ItemTemplate (or its
// selector) with the item as BindingContext, as a screen tall enough for every row would;
// SendItemTapped is a tap on a row. Templates create their content for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public enum ListViewCachingStrategy
    {
        RetainElement = 0,
        RecycleElement = 1,
        RecycleElementAndDataTemplate = 3,
    }

    public enum SeparatorVisibility
    {
        Default = 0,
        None = 1,
    }

    public enum ListViewSelectionMode
    {
        None,
        Single,
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; private set; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        public ItemVisibilityEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }

    /// <summary>Makes the content of a row (a Cell) or of any view, from a type or a function.</summary>
    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        protected DataTemplate()
        {
        }

        public DataTemplate(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            loadTemplate = () => Activator.CreateInstance(type);
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            if (loadTemplate == null)
                throw new ArgumentNullException(nameof(loadTemplate));
            this.loadTemplate = loadTemplate;
        }

        /// <summary>A new instance of the content.</summary>
        public object CreateContent()
        {
            if (loadTemplate == null)
                throw new InvalidOperationException("A DataTemplateSelector makes no content itself; use SelectTemplate.");
            return loadTemplate();
        }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("A DataTemplateSelector cannot return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ListView : View
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null,
            BindingMode.OneWayToSource, propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        List<Cell> cells = new List<Cell>();
        bool cellsStale = true;

        public ListView()
        {
        }

        /// <summary>Rows are never recycled here, so the strategy changes nothing.</summary>
        public ListView(ListViewCachingStrategy listViewCachingStrategy)
        {
        }

        /// <summary>
        /// ItemsSource and ItemTemplate are plain properties here, not BindableProperties as in
        /// Xamarin.Forms, so there is no ItemsSourceProperty to bind to and a change only raises
        /// PropertyChanged.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                var oldCollection = itemsSource as INotifyCollectionChanged;
                if (oldCollection != null)
                    oldCollection.CollectionChanged -= OnItemsChanged;
                itemsSource = value;
                var newCollection = value as INotifyCollectionChanged;
                if (newCollection != null)
                    newCollection.CollectionChanged += OnItemsChanged;
                cellsStale = true;
                OnPropertyChanged();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set
            {
                itemTemplate = value;
                foreach (var cell in cells)
                    cell.Parent = null;
                cells = new List<Cell>();
                cellsStale = true;
                OnPropertyChanged();
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;
        public bool HasUnevenRows { get; set; }
        public int RowHeight { get; set; } = -1;
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public Color SeparatorColor { get; set; } = Color.Default;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        /// <summary>
        /// Nothing in this stub ever raises Scrolled, since no row scrolls, whereas on a device it
        /// fires as the list moves.
        /// </summary>
        public event EventHandler<ScrolledEventArgs> Scrolled;

        public override IEnumerable<Element> LogicalChildren
        {
            get { return base.LogicalChildren.Concat(cells); }
        }

        /// <summary>
        /// The rows for the current items, made again when the items or the template changed (a row whose
        /// item is still there is kept). A new row raises ItemAppearing, as it would when scrolled into view.
        /// </summary>
        public IReadOnlyList<Cell> RealizeCells()
        {
            if (!cellsStale)
                return cells;
            cellsStale = false;
            var items = Items();
            var old = cells.ToList();
            var made = new List<Cell>();
            var appeared = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                var reused = old.FirstOrDefault(c => ReferenceEquals(c.BindingContext, items[i]) && c.BindingContext != null);
                if (reused != null)
                {
                    old.Remove(reused);
                    made.Add(reused);
                    continue;
                }
                made.Add(CreateCell(items[i]));
                appeared.Add(i);
            }
            foreach (var cell in old)
                cell.Parent = null;
            cells = made;
            foreach (int i in appeared)
                ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(items[i]));
            return cells;
        }

        /// <summary>A tap on the row of this item: it becomes the selection, then the cell's Tapped and ItemTapped.</summary>
        public void SendItemTapped(object item)
        {
            if (!IsEnabled)
                return;
            if (SelectionMode != ListViewSelectionMode.None)
                SelectedItem = item;
            var cell = RealizeCells().FirstOrDefault(c => Equals(c.BindingContext, item));
            if (cell != null)
                cell.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        }

        public void BeginRefresh()
        {
            IsRefreshing = true;
            var command = RefreshCommand;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }

        public void EndRefresh()
        {
            IsRefreshing = false;
        }

        /// <summary>Nothing scrolls here: every row is already shown.</summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        Cell CreateCell(object item)
        {
            var template = itemTemplate;
            var selector = template as DataTemplateSelector;
            if (selector != null)
                template = selector.SelectTemplate(item, this);
            // With no ItemTemplate, the row here is a ViewCell holding a Label with the item's
            // ToString text, whereas Xamarin.Forms makes a TextCell with that text.
            object content = template != null ? template.CreateContent() : new Label { Text = item?.ToString() };
            var cell = content as Cell ?? new ViewCell { View = (View)content };
            cell.BindingContext = item;
            cell.Parent = this;
            return cell;
        }

        List<object> Items()
        {
            return itemsSource == null ? new List<object>() : itemsSource.Cast<object>().ToList();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A change to the collection only marks the rows stale, so no row is made or dropped
            // and no ItemAppearing fires until RealizeCells is next called, whereas a device
            // updates its visible rows at once.
            cellsStale = true;
        }

        void OnSelectedItemChanged(object item)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item));
        }
    }

    public class Cell : Element
    {
        readonly ObservableCollection<MenuItem> contextActions = new ObservableCollection<MenuItem>();

        public Cell()
        {
            contextActions.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (MenuItem item in e.OldItems)
                        item.Parent = null;
                if (e.NewItems != null)
                    foreach (MenuItem item in e.NewItems)
                        item.Parent = this;
            };
        }

        public IList<MenuItem> ContextActions
        {
            get { return contextActions; }
        }

        public event EventHandler Tapped;

        public override IEnumerable<Element> LogicalChildren
        {
            get { return contextActions; }
        }

        internal void SendTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get { return view; }
            set
            {
                if (view == value)
                    return;
                if (view != null)
                    view.Parent = null;
                view = value;
                if (view != null)
                    view.Parent = this;
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get { return view == null ? base.LogicalChildren : base.LogicalChildren.Concat(new Element[] { view }); }
        }
    }
}
