/*
 * Maintains the breadcrumb model. It picks a data provider from the adapter's settings, builds a
 * root node over it, and tracks the selected and navigated nodes. Adapter changes, source changes
 * and refresh requests each go to UpdateLocker as weighted actions. Each action then rebuilds the
 * root node and re-resolves the selection from the old node's item or item chain, so node objects
 * are replaced rather than kept. BeginDataInit and EndDataInit lock and unlock that locker around
 * batch changes. Path strings are matched through the adapter's QueryPath first, then against node
 * texts case-insensitively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Helpers;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Controls.Internal {
    public class BreadcrumbDataController {
        enum SelectionChangedKind {
            Item,
            Items
        }
        internal enum UpdateNodeProperty {
            Text,
            Image,
            HasChildren
        }
        IEnumerable<object> source;
        string emptyItemText;
        /// <summary>
        /// Built once in the constructor and reused for every notification of their kind.
        /// </summary>
        readonly BreadcrumbLockerAction DataAdapterPropertyChangedAction, SourceChangedAction, RefreshDataAction;
        public IBreadcrumbDataAdapter DataAdapter { get; }
        public IBreadcrumbDataProvider DataProvider { get; private set; }
        public IEnumerable<object> Source {
            get { return source; }
            set { SetPropertyHelper.Set(ref source, value, () => OnSourceChanged()); }
        }
        public BreadcrumbRootNode RootNode { get; private set; }
        public BreadcrumbNode SelectedNode { get; private set; }
        public BreadcrumbNode NavigatedNode { get; set; }
        /// <summary>
        /// Records whether the selection came from a single item or a whole item chain, so
        /// RestoreSelection can replay it the same way after a rebuild.
        /// </summary>
        SelectionChangedKind SelectionKind { get; set; }
        public string EmptySelectionText {
            get { return emptyItemText; }
            set { SetPropertyHelper.Set(ref emptyItemText, value, OnEmptyItemTextChanged); }
        }
        public bool IsEmptySelection {
            get { return SelectedNode is BreadcrumbEmptyNode; }
        }
        BreadcrumbLocker UpdateLocker { get; set; }
        public BreadcrumbDataController(IBreadcrumbDataAdapter dataAdapter) {
            DataAdapter = dataAdapter;
            DataAdapter.PropertyChanged += OnDataAdapterPropertyChanged;
            UpdateLocker = new BreadcrumbLocker();
            DataAdapterPropertyChangedAction = CreateUpdateAction(UpdateDataProvider, 2);
            // Assigning OriginSource lets the current provider switch its list-change subscription
            // to the new source.
            SourceChangedAction = CreateUpdateAction(() => DataProvider.OriginSource = Source, 1);
            RefreshDataAction = CreateUpdateAction(() => DataProvider.RefreshData(), 0);
            UpdateDataProvider();
            UpdateRootNode();
            // Starts with an empty selection, so SelectedNode is a BreadcrumbEmptyNode rather than
            // null from the outset.
            SelectEmptyNode();
        }
        /// <summary>
        /// After the provider changes, each update rebuilds the root, replays the selection and
        /// clears NavigatedNode, since old nodes may not match the new data.
        /// </summary>
        BreadcrumbLockerAction CreateUpdateAction(Action action, int weight) {
            return new BreadcrumbLockerAction(() => {
                action();
                RestoreNodes();
            }, weight);
        }
        void OnDataAdapterPropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdateLocker.DoOrPostpone(DataAdapterPropertyChangedAction);
        }
        void OnSourceChanged() {
            UpdateLocker.DoOrPostpone(SourceChangedAction);
        }
        /// <summary>
        /// Only an empty selection shows EmptySelectionText, so a real selected node needs no
        /// update.
        /// </summary>
        void OnEmptyItemTextChanged() {
            if(IsEmptySelection)
                SelectedNode.UpdateProperty(UpdateNodeProperty.Text);
        }
        void RestoreNodes() {
            UpdateRootNode();
            RestoreSelection();
            NavigatedNode = null;
        }
        void UpdateRootNode() {
            RootNode = GetRootNode();
        }
        /// <summary>
        /// An Item selection is searched again through the provider's FindPath. An Items selection
        /// reuses the items of the old node's ancestors, topmost first.
        /// </summary>
        void RestoreSelection() {
            if(IsEmptySelection) {
                SelectEmptyNode();
                return;
            }
            switch(SelectionKind) {
                case SelectionChangedKind.Item:
                    SelectItem(SelectedNode.Item);
                    break;
                case SelectionChangedKind.Items:
                    SelectItems(GetNodesPath(SelectedNode).Select(x => x.Item));
                    break;
                default:
                    throw new Exception("SelectionChangedKind");
            }
        }
        public void BeginDataInit() {
            UpdateLocker.Lock();
        }
        public void EndDataInit() {
            UpdateLocker.Unlock();
        }
        public void RefreshData() {
            UpdateLocker.DoOrPostpone(RefreshDataAction);
        }
        void UpdateDataProvider() {
            DataProvider?.Destroy();
            DataProvider = CreateDataProvider();
        }
        /// <summary>
        /// ChildSelector or ChildMember gives a hierarchy provider, which also takes ParentMember.
        /// ParentMember alone gives a self-reference provider keyed by KeyMember. With none of
        /// these, the source is a flat list.
        /// </summary>
        IBreadcrumbDataProvider CreateDataProvider() {
            if(DataAdapter.ChildSelector != null || DataAdapter.ChildMember != null)
                return new BreadcrumbHierarchyDataProvider(this, DataAdapter.ParentMember, DataAdapter.GetHierarchyChildrenAccessor());
            if(DataAdapter.ParentMember != null)
                return new BreadcrumbSelfReferenceDataProvider(this, DataAdapter.KeyMember, DataAdapter.ParentMember);
            return new BreadcrumbPlainListDataProvider(this);
        }
        public void SelectItem(object item) {
            UpdateSelection(FindItem(item), SelectionChangedKind.Item);
        }
        public void SelectNode(BreadcrumbNode node) {
            UpdateSelection(node, SelectionChangedKind.Item);
        }
        public void SelectItems(IEnumerable<object> items) {
            UpdateSelection(FindItems(items), SelectionChangedKind.Items);
        }
        /// <summary>
        /// A trailing separator is dropped first. Only a QueryPath hit counts as an Items
        /// selection. If neither lookup finds a node, the empty node is selected.
        /// </summary>
        public void SelectPath(string path, string separator) {
            var splittedPath = SplitPath(path, separator, true);
            var node = QueryPath(splittedPath);
            if(node != null)
                UpdateSelection(node, SelectionChangedKind.Items);
            else
                UpdateSelection(FindNode(splittedPath), SelectionChangedKind.Item);
        }
        void SelectEmptyNode() {
            UpdateSelection(null, SelectionChangedKind.Item);
        }
        void UpdateSelection(BreadcrumbNode selectedNode, SelectionChangedKind kind) {
            // A null node, from a failed lookup or SelectEmptyNode, becomes a fresh
            // BreadcrumbEmptyNode.
            SelectedNode = selectedNode ?? GetEmptySelectionNode();
            SelectionKind = kind;
        }
        /// <summary>
        /// Everything before the last separator is the parent path, and the last segment is a
        /// prefix filter. For example, "a/b/c" with "/" lists children of a/b whose text starts
        /// with "c", while "a/b/" lists all of them. NavigatedNode is looked up again only when the
        /// parent path changes. An empty parent path falls back to RootNode, but an unmatched
        /// non-empty one makes the result null.
        /// </summary>
        public ReadOnlyCollection<BreadcrumbPathNode> Navigate(string path, string separator) {
            var splittedPath = SplitPath(path, separator, false);
            var parentPath = splittedPath.Take(splittedPath.Length - 1).ToArray();
            string filtrationString = splittedPath.LastOrDefault() ?? string.Empty;
            if(NavigatedNode == null || ShouldUpdateNavigatedNode(GetPath(NavigatedNode).ToArray(), parentPath)) {
                NavigatedNode = QueryPath(parentPath)
                                ?? FindNode(parentPath)
                                ?? (parentPath.Any() 
                                    ? null 
                                    : RootNode);
            }
            return NavigatedNode
                ?.ChildNodes
                .Where(x => x.Text.StartsWith(filtrationString, StringComparison.InvariantCultureIgnoreCase))
                .Select(x => ConvertToPathNode(x, separator))
                .ToReadOnlyCollection();
        }
        /// <summary>
        /// Segments compare case-insensitively; any difference in count or text forces a new
        /// lookup.
        /// </summary>
        static bool ShouldUpdateNavigatedNode(string[] oldPath, string[] newPath) {
            if(oldPath.Length != newPath.Length)
                return true;

            for(int i = 0; i < newPath.Length; i++) {
                if(!CompareString(oldPath[i], newPath[i]))
                    return true;
            }
            return false;
        }
        static BreadcrumbPathNode ConvertToPathNode(BreadcrumbNode node, string separator) {
            return new BreadcrumbPathNode(node.Item, string.Join(separator, GetPath(node)), node.Image, node.Text);
        }
        public BreadcrumbNode FindItem(object item) {
            if(item == null)
                return null;
            // The provider returns the item's chain topmost first, and GetNode builds fresh nodes
            // along it.
            var path = DataProvider.FindPath(item);
            return GetNode(path);
        }
        public BreadcrumbNode FindItems(IEnumerable<object> items) {
            return GetNode(items);
        }
        public BreadcrumbNode FindPath(string path, string separator) {
            var splittedPath = SplitPath(path, separator, true);
            return QueryPath(splittedPath) ?? FindNode(splittedPath);
        }
        BreadcrumbNode QueryPath(IEnumerable<string> path) {
            return DataAdapter.QueryPath(path).With(x => FindItems(x));
        }
        /// <summary>
        /// Walks down from RootNode, matching each segment to a child's text. When several children
        /// share a text, the first wins; an unmatched segment gives null.
        /// </summary>
        BreadcrumbNode FindNode(IEnumerable<string> path) {
            if(path == null || !path.Any())
                return null;

            BreadcrumbNode currentNode = RootNode;
            foreach(var pathPart in path) {
                var nodes = currentNode.ChildNodes
                    .Where(node => CompareString(node.Text, pathPart))
                    .ToArray();
                if(!nodes.Any())
                    return null;
                currentNode = nodes[0];
            }
            return currentNode;
        }
        /// <summary>
        /// Each item's node becomes the parent of the next, and the last node is returned. For
        /// example, [A, B, C] yields C, whose parent is B, whose parent is A. An empty sequence
        /// gives null.
        /// </summary>
        BreadcrumbNode GetNode(IEnumerable<object> hierarchy) {
            if(hierarchy == null)
                return null;

            BreadcrumbNode parentNode = null;
            foreach(var item in hierarchy) {
                parentNode = CreateNode(parentNode, item);
            }
            return parentNode;
        }
        public BreadcrumbNode CreateNode(BreadcrumbNode parentNode, object item) {
            return new BreadcrumbNode(parentNode, item, this);
        }
        /// <summary>
        /// Display and image changes update only this node. A change to the child, parent or key
        /// member needs a full RefreshData. Member names match case-insensitively.
        /// </summary>
        internal void NotifyItemPropertyChanged(BreadcrumbNode node, string propertyName) {
            if(CompareString(propertyName, DataAdapter.DisplayMember))
                node.UpdateProperty(UpdateNodeProperty.Text);
            else if(CompareString(propertyName, DataAdapter.ImageMember))
                node.UpdateProperty(UpdateNodeProperty.Image);
            else if(CompareString(propertyName, DataAdapter.ChildMember) || CompareString(propertyName, DataAdapter.ParentMember) || CompareString(propertyName, DataAdapter.KeyMember))
                RefreshData();
        }
        BreadcrumbRootNode GetRootNode() {
            return new BreadcrumbRootNode(this);
        }
        BreadcrumbNode GetEmptySelectionNode() {
            return new BreadcrumbEmptyNode(this);
        }
        /// <summary>
        /// ignoreLastSeparator removes one trailing separator, so "a/b/" with "/" yields ["a", "b"]
        /// instead of ["a", "b", ""].
        /// </summary>
        static string[] SplitPath(string path, string separator, bool ignoreLastSeparator) {
            if(path == null)
                return EmptyArray<string>.Instance;
            if(ignoreLastSeparator && path.EndsWith(separator))
                path = path.Substring(0, path.Length - separator.Length);
            return path.Split(separator.YieldIfNotNullToArray(), StringSplitOptions.None);
        }
        /// <summary>
        /// Unfolds through ParentNode until null, then reverses, so the sequence runs from the
        /// topmost ancestor down to the node itself.
        /// </summary>
        public static IEnumerable<BreadcrumbNode> GetNodesPath(BreadcrumbNode node) {
            if(node == null)
                return null;
            return node
                .Unfold(x => x.ParentNode, x => x == null)
                .Reverse();
        }
        public static string GetPath(BreadcrumbNode node, string separator) {
            return string.Join(separator, GetPath(node));
        }
        static IEnumerable<string> GetPath(BreadcrumbNode node) {
            var nodes = GetNodesPath(node);
            if(nodes == null)
                return null;
            return nodes.Select(x => x.Text);
        }
        internal static bool CompareString(string a, string b) {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Gives any source an IBindingList so ListChanged can be watched. A non-IList enumerable
        /// is wrapped first, and a list that is not already an IBindingList is adapted with item
        /// property notifications off.
        /// </summary>
        internal static IBindingList ExtractListSource(IEnumerable source) {
            if(source == null)
                return null;
            var list = source as IList ?? new EnumerableObservableWrapper<object>(source);
            return list as IBindingList
                ?? BindingListAdapterBase.CreateFromList(list, ItemPropertyNotificationMode.False);
        }
        internal static bool IsEmptyCollection(IEnumerable<object> collection) {
            return collection == null || !collection.Any();
        }
    }
}
