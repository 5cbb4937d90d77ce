// Stand-in for Xceed.Wpf.AvalonDock.DockingManager (Extended.Wpf.Toolkit, not served here): a plain tabbed host that
// shows its documents as tabs and each anchorable pane of its layout as a tab strip beside them.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// The control that docks documents and side panels.
    /// </summary>
    [ContentProperty(nameof(Layout))]
    public class DockingManager : Control
    {
        /// <summary>Identifies <see cref="DocumentsSource"/>.</summary>
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, OnSourceChanged));

        /// <summary>Identifies <see cref="AnchorablesSource"/>.</summary>
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null, OnSourceChanged));

        /// <summary>Identifies <see cref="ActiveContent"/>.</summary>
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            nameof(ActiveContent), typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnActiveContentChanged));

        private readonly DockPanel host = new DockPanel();
        private readonly TabControl documentTabs = new TabControl();
        private readonly Dictionary<object, TabItem> tabs = new Dictionary<object, TabItem>();
        private readonly Dictionary<ILayoutContainer, TabControl> paneTabs = new Dictionary<ILayoutContainer, TabControl>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DockingManager"/> class.
        /// </summary>
        public DockingManager()
        {
            this.AddVisualChild(this.host);
            this.host.Children.Add(this.documentTabs);
            this.documentTabs.SelectionChanged += (s, e) =>
            {
                if (e.OriginalSource == this.documentTabs)
                {
                    this.ActiveContent = (this.documentTabs.SelectedItem as TabItem)?.Content;
                }
            };
        }

        /// <summary>
        /// Gets or sets the items shown as documents, one tab each.
        /// </summary>
        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)this.GetValue(DocumentsSourceProperty);
            set => this.SetValue(DocumentsSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the items shown as anchorables (side panels), placed in the panes of <see cref="Layout"/>.
        /// </summary>
        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)this.GetValue(AnchorablesSourceProperty);
            set => this.SetValue(AnchorablesSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the document in front.
        /// </summary>
        public object ActiveContent
        {
            get => this.GetValue(ActiveContentProperty);
            set => this.SetValue(ActiveContentProperty, value);
        }

        /// <summary>
        /// Gets or sets the layout whose panes take the anchorables.
        /// </summary>
        public LayoutRoot Layout { get; set; } = new LayoutRoot();

        /// <summary>
        /// Gets or sets the selector of the template that shows each item.
        /// </summary>
        public DataTemplateSelector LayoutItemTemplateSelector
        {
            get => this.documentTabs.ContentTemplateSelector;
            set => this.documentTabs.ContentTemplateSelector = value;
        }

        /// <summary>
        /// Gets or sets the selector of the style of each item's tab.
        /// </summary>
        public StyleSelector LayoutItemContainerStyleSelector { get; set; }

        /// <summary>
        /// Gets or sets the context menu shown on document tabs.
        /// </summary>
        public ContextMenu DocumentContextMenu { get; set; } = new ContextMenu();

        /// <summary>
        /// Gets or sets the strategy that places contents as they are shown.
        /// </summary>
        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        /// <inheritdoc />
        protected override int VisualChildrenCount => 1;

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index) => this.host;

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {
            this.host.Measure(constraint);
            return this.host.DesiredSize;
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            this.host.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager manager = (DockingManager)d;
            if (e.OldValue is INotifyCollectionChanged oldItems)
            {
                oldItems.CollectionChanged -= manager.OnItemsChanged;
            }
            manager.Reset(e.Property == DocumentsSourceProperty);
            if (e.NewValue is INotifyCollectionChanged newItems)
            {
                newItems.CollectionChanged += manager.OnItemsChanged;
            }
        }

        private static void OnActiveContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DockingManager manager = (DockingManager)d;
            if (e.NewValue != null && manager.tabs.TryGetValue(e.NewValue, out TabItem tab))
            {
                tab.IsSelected = true;
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            bool documents = sender == this.DocumentsSource;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.Reset(documents);
                return;
            }
            foreach (object item in e.OldItems ?? new object[0])
            {
                this.Hide(item);
            }
            foreach (object item in e.NewItems ?? new object[0])
            {
                this.Show(item, documents);
            }
        }

        /// <summary>
        /// Takes down the tabs of the documents (or anchorables) and shows those of the source anew.
        /// </summary>
        private void Reset(bool documents)
        {
            foreach (object item in this.tabs.Keys.Where(k => (this.tabs[k].Parent == this.documentTabs) == documents).ToList())
            {
                this.Hide(item);
            }
            foreach (object item in (documents ? this.DocumentsSource : this.AnchorablesSource) ?? new object[0])
            {
                this.Show(item, documents);
            }
        }

        /// <summary>
        /// Places the item in the layout (asking <see cref="LayoutUpdateStrategy"/> first, as AvalonDock does) and
        /// adds its tab.
        /// </summary>
        private void Show(object item, bool document)
        {
            TabItem tab = new TabItem { Content = item, DataContext = item };
            tab.Style = this.LayoutItemContainerStyleSelector?.SelectStyle(item, tab);
            this.tabs[item] = tab;
            if (document)
            {
                LayoutDocument layoutDocument = new LayoutDocument { Content = item };
                LayoutDocumentPane pane = this.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
                if (this.LayoutUpdateStrategy?.BeforeInsertDocument(this.Layout, layoutDocument, pane) != true)
                {
                    (pane ?? this.Add(new LayoutDocumentPane())).Children.Add(layoutDocument);
                }
                this.LayoutUpdateStrategy?.AfterInsertDocument(this.Layout, layoutDocument);
                tab.Tag = layoutDocument;
                tab.ContextMenu = this.DocumentContextMenu;
                tab.PreviewMouseRightButtonDown += (s, e) => tab.IsSelected = true;
                this.documentTabs.Items.Add(tab);
                return;
            }
            LayoutAnchorable anchorable = new LayoutAnchorable { Content = item };
            if (this.LayoutUpdateStrategy?.BeforeInsertAnchorable(this.Layout, anchorable, null) != true)
            {
                (this.Layout.Descendents().OfType<LayoutAnchorablePane>().FirstOrDefault() ?? this.Add(new LayoutAnchorablePane())).Children.Add(anchorable);
            }
            this.LayoutUpdateStrategy?.AfterInsertAnchorable(this.Layout, anchorable);
            tab.Tag = anchorable;
            TabControl paneTabs = this.TabsOf(anchorable.Parent);
            paneTabs.Items.Add(tab);
            // A side panel is shown while its tab is visible (the style binds it to the panel) and comes to the front
            // when it is shown.
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(TabItem)).AddValueChanged(tab, (s, e) => ShowPane(paneTabs, tab));
            ShowPane(paneTabs, tab);
        }

        private void Hide(object item)
        {
            if (this.tabs.TryGetValue(item, out TabItem tab))
            {
                this.tabs.Remove(item);
                LayoutContent content = (LayoutContent)tab.Tag;
                IList pane = (content.Parent as LayoutAnchorablePane)?.Children ?? (IList)(content.Parent as LayoutDocumentPane)?.Children;
                pane?.Remove(content);
                ((TabControl)tab.Parent).Items.Remove(tab);
            }
        }

        private T Add<T>(T pane) where T : LayoutElement
        {
            this.Layout.Children.Add(pane);
            return pane;
        }

        /// <summary>
        /// Gets the tab strip of an anchorable pane: on the left when the pane comes before the document pane in the
        /// layout, else on the right.
        /// </summary>
        private TabControl TabsOf(ILayoutContainer pane)
        {
            if (!this.paneTabs.TryGetValue(pane, out TabControl paneTabs))
            {
                paneTabs = new TabControl { Width = 300, ContentTemplateSelector = this.LayoutItemTemplateSelector };
                List<ILayoutElement> elements = this.Layout.Descendents().ToList();
                int documentPane = elements.FindIndex(e => e is LayoutDocumentPane);
                DockPanel.SetDock(paneTabs, documentPane >= 0 && elements.IndexOf(pane) > documentPane ? Dock.Right : Dock.Left);
                this.host.Children.Insert(0, paneTabs);
                this.paneTabs[pane] = paneTabs;
            }
            return paneTabs;
        }

        private static void ShowPane(TabControl paneTabs, TabItem tab)
        {
            List<TabItem> visible = paneTabs.Items.OfType<TabItem>().Where(t => t.Visibility == Visibility.Visible).ToList();
            if (tab.Visibility == Visibility.Visible)
            {
                tab.IsSelected = true;
            }
            else if (tab.IsSelected && visible.Any())
            {
                visible[0].IsSelected = true;
            }
            paneTabs.Visibility = visible.Any() ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
