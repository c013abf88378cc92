// Stand-in for Xamarin.Forms ListView, cells and data templates: one cell per ItemsSource item, that item as its binding context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Xamarin.Forms
{
    /// <summary>Creates an element of a type; bindings and values set on the template are set on each element.</summary>
    public class DataTemplate
    {
        private readonly Type type;
        private readonly List<KeyValuePair<BindableProperty, string>> bindings = new List<KeyValuePair<BindableProperty, string>>();
        private readonly List<KeyValuePair<BindableProperty, object>> values = new List<KeyValuePair<BindableProperty, object>>();

        public DataTemplate(Type type)
        {
            this.type = type;
        }

        protected DataTemplate()
        {
        }

        public void SetBinding(BindableProperty property, string path)
        {
            bindings.Add(new KeyValuePair<BindableProperty, string>(property, path));
        }

        public void SetValue(BindableProperty property, object value)
        {
            values.Add(new KeyValuePair<BindableProperty, object>(property, value));
        }

        internal object CreateContent()
        {
            var content = (BindableObject)Activator.CreateInstance(type);
            foreach (KeyValuePair<BindableProperty, object> v in values)
                content.SetValue(v.Key, v.Value);
            foreach (KeyValuePair<BindableProperty, string> b in bindings)
                content.SetBinding(b.Key, b.Value);
            return content;
        }
    }

    /// <summary>Chooses the template for each item.</summary>
    public abstract class DataTemplateSelector : DataTemplate
    {
        internal DataTemplate SelectTemplate(object item, BindableObject container)
        {
            DataTemplate t = OnSelectTemplate(item, container);
            // A selector returned by OnSelectTemplate is followed recursively here, whereas
            // Xamarin.Forms throws NotSupportedException in that case.
            return t is DataTemplateSelector s ? s.SelectTemplate(item, container) : t;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    /// <summary>A list row. Tapped runs when the host taps the row (ListView.SendItemTapped).</summary>
    public abstract class Cell : Element
    {
        public event EventHandler Tapped;

        /// <summary>Rows are not measured: nothing to update.</summary>
        public void ForceUpdateSize()
        {
        }

        internal void SendTapped()
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ViewCell : Cell
    {
        private View view;

        public View View
        {
            get => view;
            set
            {
                Release(view);
                view = value;
                Adopt(value);
            }
        }

        internal override IEnumerable<BindableObject> ContextChildren()
        {
            yield return view;
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell));

        public static readonly BindableProperty TextColorProperty = TextProperties.TextColor;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
    }

    public enum ListViewSelectionMode
    {
        None,
        Single
    }

    public enum SeparatorVisibility
    {
        Default,
        None
    }

    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(object item, int itemIndex)
        {
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Item { get; }

        public int ItemIndex { get; }
    }

    public class ItemVisibilityEventArgs : EventArgs
    {
        /// <summary>
        /// Only the index is carried here; the Xamarin.Forms args also carry the Item.
        /// </summary>
        internal ItemVisibilityEventArgs(int itemIndex)
        {
            ItemIndex = itemIndex;
        }

        public int ItemIndex { get; }
    }

    /// <summary>Keeps one cell per ItemsSource item (following INotifyCollectionChanged); every row counts as
    /// visible, so ItemAppearing is raised for each new cell. The host reads Cells and taps with SendItemTapped.</summary>
    public class ListView : View
    {
        private readonly List<Cell> cells = new List<Cell>();
        private IEnumerable itemsSource;
        private DataTemplate itemTemplate;
        private object selectedItem;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged += SourceChanged;
                BuildCells(false);
            }
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                BuildCells(true);
            }
        }

        public object SelectedItem
        {
            get => selectedItem;
            // A plain field, so setting it raises no property change and no ItemSelected event,
            // unlike the bindable SelectedItem of Xamarin.Forms.
            set => selectedItem = value;
        }

        public ListViewSelectionMode SelectionMode { get; set; } = ListViewSelectionMode.Single;

        public SeparatorVisibility SeparatorVisibility { get; set; }

        public bool HasUnevenRows { get; set; }

        public int RowHeight { get; set; } = -1;

        /// <summary>Host: the rows, in ItemsSource order.</summary>
        public IReadOnlyList<Cell> Cells => cells;

        /// <summary>Host: a tap on row <paramref name="index"/> (Cell.Tapped, selection, ItemTapped).</summary>
        public void SendItemTapped(int index)
        {
            if (!IsEnabled || index < 0 || index >= cells.Count)
                return;
            Cell cell = cells[index];
            object item = cell.BindingContext;
            cell.SendTapped();
            if (SelectionMode != ListViewSelectionMode.None)
                SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item, index));
        }

        internal override IEnumerable<BindableObject> ContextChildren()
        {
            yield break;
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildCells(false);
        }

        /// <summary>Makes the cells match the items; cells of items still present are kept unless the template changed.</summary>
        private void BuildCells(bool templateChanged)
        {
            var old = new List<Cell>(cells);
            cells.Clear();
            if (templateChanged)
            {
                foreach (Cell c in old)
                    Release(c);
                old.Clear();
            }
            var created = new List<int>();
            if (itemsSource != null && itemTemplate != null)
            {
                foreach (object item in itemsSource)
                {
                    int k = old.FindIndex(c => ReferenceEquals(c.BindingContext, item));
                    if (k >= 0)
                    {
                        cells.Add(old[k]);
                        old.RemoveAt(k);
                        continue;
                    }
                    DataTemplate t = itemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, this) : itemTemplate;
                    var cell = (Cell)t.CreateContent();
                    Adopt(cell);
                    cell.BindingContext = item;
                    created.Add(cells.Count);
                    cells.Add(cell);
                }
            }
            foreach (Cell c in old)
                Release(c);
            foreach (int i in created)
                ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(i));
        }
    }
}
