// Stand-in for the layout model of Xceed.Wpf.AvalonDock.Layout (Extended.Wpf.Toolkit, not served here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// An element of the docking layout.
    /// </summary>
    public interface ILayoutElement
    {
        /// <summary>
        /// Gets the container that holds this element, or null.
        /// </summary>
        ILayoutContainer Parent { get; }
    }

    /// <summary>
    /// A layout element that holds other layout elements.
    /// </summary>
    public interface ILayoutContainer : ILayoutElement
    {
        /// <summary>
        /// Gets the elements held.
        /// </summary>
        IEnumerable<ILayoutElement> Children { get; }
    }

    /// <summary>
    /// Base of the layout elements.
    /// </summary>
    public abstract class LayoutElement : ILayoutElement
    {
        /// <summary>
        /// Gets the container that holds this element, or null.
        /// </summary>
        public ILayoutContainer Parent { get; internal set; }
    }

    /// <summary>
    /// A layout element holding children of type <typeparamref name="T"/>; adding a child makes this its parent.
    /// </summary>
    /// <typeparam name="T">The child type.</typeparam>
    [ContentProperty(nameof(Children))]
    public abstract class LayoutGroup<T> : LayoutElement, ILayoutContainer where T : class, ILayoutElement
    {
        private readonly ObservableCollection<T> children = new ObservableCollection<T>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutGroup{T}"/> class.
        /// </summary>
        protected LayoutGroup()
        {
            this.children.CollectionChanged += this.OnChildrenChanged;
        }

        /// <summary>
        /// Gets the children.
        /// </summary>
        public ObservableCollection<T> Children => this.children;

        IEnumerable<ILayoutElement> ILayoutContainer.Children => this.children;

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutElement child in e.OldItems)
                {
                    if (child.Parent == this)
                    {
                        child.Parent = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (LayoutElement child in e.NewItems)
                {
                    if (child.Parent is LayoutGroup<T> oldParent && oldParent != this)
                    {
                        oldParent.Children.Remove((T)(object)child);
                    }
                    child.Parent = this;
                }
            }
        }
    }

    /// <summary>
    /// The root of a docking layout.
    /// </summary>
    public class LayoutRoot : LayoutGroup<LayoutElement>
    {
    }

    /// <summary>
    /// A window floating outside the docking manager.
    /// </summary>
    public class LayoutFloatingWindow : LayoutGroup<LayoutElement>
    {
    }

    /// <summary>
    /// A pane of anchorable (side panel) contents, found by its name.
    /// </summary>
    public class LayoutAnchorablePane : LayoutGroup<LayoutAnchorable>
    {
        /// <summary>
        /// Gets or sets the name given to the pane in the layout markup.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// The pane that holds the documents.
    /// </summary>
    public class LayoutDocumentPane : LayoutGroup<LayoutDocument>
    {
    }

    /// <summary>
    /// Base of the layout contents (documents and anchorables).
    /// </summary>
    public abstract class LayoutContent : LayoutElement
    {
        /// <summary>
        /// Gets or sets the content (usually a view model).
        /// </summary>
        public object Content { get; set; }
    }

    /// <summary>
    /// A side panel content.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
    }

    /// <summary>
    /// A document content.
    /// </summary>
    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>
    /// Walks the layout tree.
    /// </summary>
    public static class LayoutElementExtensions
    {
        /// <summary>
        /// Returns every element below the element, depth first.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The descendents.</returns>
        public static IEnumerable<ILayoutElement> Descendents(this ILayoutElement element)
        {
            if (element is ILayoutContainer container)
            {
                foreach (ILayoutElement child in container.Children)
                {
                    yield return child;
                    foreach (ILayoutElement descendent in child.Descendents())
                    {
                        yield return descendent;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest ancestor of type <typeparamref name="T"/>, or null.
        /// </summary>
        /// <typeparam name="T">The ancestor type.</typeparam>
        /// <param name="element">The element.</param>
        /// <returns>The ancestor, or null.</returns>
        public static T FindParent<T>(this ILayoutElement element)
        {
            ILayoutContainer parent = element.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }
            return parent is T found ? found : default(T);
        }
    }
}
