/*
 * Builds a lazily expanded tree of nodes over the controller's data. Each node reads its item's
 * text, image and has-children flag once, through the controller's adapter. It asks the
 * controller's provider for children only when ChildNodes is first read, and makes each child
 * through Controller.CreateNode. The root node has no item and places the provider's roots under
 * no parent node; the empty node is a root whose text is the empty-selection text. UpdateProperty
 * is how the controller re-reads one cached value and notifies listeners. BreadcrumbPathNode is a
 * fixed record of an item, its path, image and text.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls.Internal {
    /// <summary>
    /// Text, Image and HasChildren are read once and kept until UpdateProperty reads one again.
    /// Child nodes are built on first read. Changes of an item that notifies go to the controller.
    /// </summary>
    public class BreadcrumbNode : INotifyPropertyChanged {
        /// <summary>
        /// Null until ChildNodes is first read; nothing in this class clears it, so a changed child
        /// list only shows through newly built nodes.
        /// </summary>
        BreadcrumbNode[] childNodes;
        protected BreadcrumbDataController Controller { get; }
        public BreadcrumbNode ParentNode { get; }
        public object Item { get; }
        public string Text { get; private set; }
        public ImageSource Image { get; private set; }
        public bool HasChildren { get; private set; }
        public IEnumerable<BreadcrumbNode> ChildNodes {
            // Children get ChildParentNode as their parent, which is null for a root node, so top
            // items have no ParentNode.
            get { return childNodes ?? (childNodes = GetChildItems().Select(x => Controller.CreateNode(ChildParentNode, x)).ToArray()); }
        }
        protected virtual BreadcrumbNode ChildParentNode { get { return this; } }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Controller is assigned before the three Get calls because those calls, including the
        /// overrides in the root and empty nodes, read it during base construction.
        /// </summary>
        public BreadcrumbNode(BreadcrumbNode parentNode, object item, BreadcrumbDataController controller) {
            ParentNode = parentNode;
            Item = item;
            Controller = controller;
            Text = GetText();
            Image = GetImage();
            HasChildren = GetHasChildren();
            // Each change of a notifying item goes to the controller together with this node and
            // the property name; the controller decides what to refresh.
            var notifier = item as INotifyPropertyChanged;
            if(notifier != null)
                notifier.PropertyChanged += (sender, e) => controller.NotifyItemPropertyChanged(this, e.PropertyName);
        }
        /// <summary>
        /// A value outside the three cases re-reads nothing, but the event is still raised. The
        /// event name is the enum name, so Text raises "Text", as the empty-selection test expects.
        /// </summary>
        internal void UpdateProperty(BreadcrumbDataController.UpdateNodeProperty property) {
            switch(property) {
                case BreadcrumbDataController.UpdateNodeProperty.Text:
                    Text = GetText();
                    break;
                case BreadcrumbDataController.UpdateNodeProperty.Image:
                    Image = GetImage();
                    break;
                case BreadcrumbDataController.UpdateNodeProperty.HasChildren:
                    HasChildren = GetHasChildren();
                    break;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.ToString()));
        }
        protected virtual string GetText() {
            return Controller.DataAdapter.GetDisplayText(Item);
        }
        protected virtual ImageSource GetImage() {
            return Controller.DataAdapter.GetImage(Item);
        }
        bool GetHasChildren() {
            // When the adapter gives null, the flag comes from fetching the child items. For
            // example, Pictures has an empty Children list, so it gives false and Documents gives
            // true.
            return Controller.DataAdapter.HasChildren(Item) ?? !BreadcrumbDataController.IsEmptyCollection(GetChildItems());
        }
        protected virtual IEnumerable<object> GetChildItems() {
            return Controller.DataProvider.GetChildren(Item);
        }
    }
    /// <summary>
    /// No item and no text. Its child nodes are the provider's roots with no parent node, so a path
    /// found from here starts at its top item.
    /// </summary>
    public class BreadcrumbRootNode : BreadcrumbNode {
        public BreadcrumbRootNode(BreadcrumbDataController controller) : base(null, null, controller) { }
        /// <summary>
        /// Null rather than this, so paths built upward from a top item stop at that item and do
        /// not include this textless root.
        /// </summary>
        protected override BreadcrumbNode ChildParentNode { get { return null; } }
        protected override string GetText() {
            return null;
        }
        protected override ImageSource GetImage() {
            return null;
        }
        protected override IEnumerable<object> GetChildItems() {
            return Controller.DataProvider.Roots;
        }
    }
    /// <summary>
    /// The empty selection: its text is the controller's EmptySelectionText.
    /// </summary>
    public class BreadcrumbEmptyNode : BreadcrumbRootNode {
        public BreadcrumbEmptyNode(BreadcrumbDataController controller) : base(controller) { }
        /// <summary>
        /// Its child items are still the provider's roots, which it inherits from
        /// BreadcrumbRootNode.
        /// </summary>
        protected override string GetText() {
            return Controller.EmptySelectionText;
        }
    }
    /// <summary>
    /// Returned by Navigate; Path holds the full separator-joined path, such as
    /// "Documents/Reports", while Text holds only the node's own text.
    /// </summary>
    public class BreadcrumbPathNode {
        public object Item { get; }
        public string Path { get; }
        public ImageSource Image { get; }
        public string Text { get; }
        public BreadcrumbPathNode(object item, string path, ImageSource image, string text) {
            Item = item;
            Path = path;
            Image = image;
            Text = text;
        }
    }
}
