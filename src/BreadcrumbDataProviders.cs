/*
 * Turns the controller's source into a tree for the breadcrumb. Each provider exposes root items,
 * an item's children, and FindPath, which returns an item's chain from its root down to the item.
 * The base class stores OriginSource, watches it as an IBindingList, and passes list changes other
 * than property-descriptor changes to a hook. The flat and hierarchy providers answer each such
 * change with Controller.RefreshData. The self-reference provider instead derives parent and child
 * maps from key and parent members and rebuilds them in its own RefreshData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Controls.Internal {
    public abstract class BreadcrumbBaseDataProvider : IBreadcrumbDataProvider {
        /// <summary>
        /// Changes to the list's property descriptors don't alter its items, so they trigger no
        /// refresh.
        /// </summary>
        private static ListChangedType[] IgnoredChangedTypes = new ListChangedType[] {
            ListChangedType.PropertyDescriptorAdded,
            ListChangedType.PropertyDescriptorDeleted,
            ListChangedType.PropertyDescriptorChanged
        };
        IEnumerable<object> originSource;
        public abstract IEnumerable<object> Roots { get; }
        public abstract IEnumerable<object> FindPath(object item);
        public abstract IEnumerable<object> GetChildren(object item);
        protected BreadcrumbDataController Controller { get; private set; }
        public IEnumerable<object> OriginSource {
            get { return originSource; }
            // Null is stored as an empty array, so providers can enumerate OriginSource without
            // null checks.
            set { SetPropertyHelper.Set(ref originSource, value ?? EmptyArray<object>.Instance, () => OnOriginSourceChanged()); }
        }
        IBindingList SourceList { get; set; }
        public BreadcrumbBaseDataProvider(BreadcrumbDataController controller) {
            Controller = controller;
        }
        /// <summary>
        /// Unsubscribes from the old list before replacing it, so a replaced source stops raising
        /// refreshes.
        /// </summary>
        void OnOriginSourceChanged() {
            DetachSourceListChanged();
            SourceList = BreadcrumbDataController.ExtractListSource(OriginSource);
            AttachSourceListChanged();
            OnOriginSourceChangedOverride();
        }
        void AttachSourceListChanged() {
            if(SourceList != null)
                SourceList.ListChanged += OnOriginListChanged;
        }
        void DetachSourceListChanged() {
            if(SourceList != null)
                SourceList.ListChanged -= OnOriginListChanged;
        }
        protected virtual void OnOriginSourceChangedOverride() { }
        void OnOriginListChanged(object sender, ListChangedEventArgs e) {
            if(IgnoredChangedTypes.Contains(e.ListChangedType))
                return;
            OnOriginListChangedOverride();
        }
        protected virtual void OnOriginListChangedOverride() { }
        public virtual void RefreshData(){}
        /// <summary>
        /// The controller calls this before replacing the provider, which ends the list
        /// subscription.
        /// </summary>
        public void Destroy() {
            DetachSourceListChanged();
        }
    }
    /// <summary>
    /// The source's items are the roots, with no children.
    /// </summary>
    public class BreadcrumbPlainListDataProvider : BreadcrumbBaseDataProvider {
        public override IEnumerable<object> Roots { get { return OriginSource; } }
        public BreadcrumbPlainListDataProvider(BreadcrumbDataController controller) : base(controller) {
            OriginSource = controller.Source;
        }
        protected override void OnOriginListChangedOverride() {
            Controller.RefreshData();
        }
        public override IEnumerable<object> FindPath(object item) {
            // A flat list's path is the item alone; the result is null when the source doesn't
            // contain the item.
            return OriginSource.Contains(item) ? new[] { item } : null;
        }
        public override IEnumerable<object> GetChildren(object item) {
            return EmptyArray<object>.Instance;
        }
    }
    /// <summary>
    /// The source's items are the roots and the accessor gives the children. FindPath climbs the
    /// ParentMember value, the parent item itself, when there is one, else searches depth-first
    /// from the roots.
    /// </summary>
    public class BreadcrumbHierarchyDataProvider : BreadcrumbPlainListDataProvider {
        string ParentMember { get; }
        HierarchyChildrenAccessor ChildrenAccessor { get; }
        public BreadcrumbHierarchyDataProvider(BreadcrumbDataController controller, string parentMember, HierarchyChildrenAccessor childrenAccessor) : base(controller) {
            ParentMember = parentMember;
            ChildrenAccessor = childrenAccessor;
        }
        /// <summary>
        /// Stops at an item with no parent or on a repeated item, so parent cycles end.
        /// </summary>
        public override IEnumerable<object> FindPath(object item) {
            if(ParentMember == null)
                return SearchPath(Roots, item);
            var result = new List<object>();
            // Each step inserts at the front, so the list runs topmost first. For example, C with
            // parent B, and B with parent A, gives [A, B, C]. The climb also ends when the parent
            // is null or can't be read.
            for(var current = item; current != null && !result.Contains(current); current = PropertyDescriptorHelper.TryGetMemberValue(current, ParentMember).GetValueOrDefault(null))
                result.Insert(0, current);
            return result;
        }
        IEnumerable<object> SearchPath(IEnumerable<object> items, object item) {
            foreach(var current in items) {
                // An item equal to the target returns an empty tail. A deeper match returns its
                // chain with the current item in front, such as [root, child, target]. Null means
                // the target is not in this branch.
                var path = Equals(current, item) ? EmptyArray<object>.Instance : SearchPath(GetChildren(current), item);
                if(path != null)
                    return new[] { current }.Concat(path);
            }
            return null;
        }
        public override IEnumerable<object> GetChildren(object item) {
            return ChildrenAccessor(item);
        }
    }
    public class BreadcrumbSelfReferenceDataProvider : BreadcrumbBaseDataProvider {
        string KeyMember { get; }
        string ParentMember { get; }
        Dictionary<object, List<object>> ChildrenMap;
        Dictionary<object, object> ParentMap;
        object[] RootsCollection { get; set; }
        public override IEnumerable<object> Roots { get { return RootsCollection; } }
        bool IsInitialized { get; }
        /// <summary>
        /// The maps and roots are built directly here. IsInitialized stays false until then, so the
        /// OriginSource assignment doesn't call Controller.RefreshData while the controller is
        /// still creating this provider.
        /// </summary>
        public BreadcrumbSelfReferenceDataProvider(BreadcrumbDataController controller, string keyMember, string parentMember) : base(controller) {
            IsInitialized = false;
            KeyMember = keyMember;
            ParentMember = parentMember;
            ChildrenMap = new Dictionary<object, List<object>>();
            ParentMap = new Dictionary<object, object>();
            OriginSource = controller.Source;
            RefreshHierarchy();
            UpdateRoot();
            IsInitialized = true;
        }
        protected override void OnOriginSourceChangedOverride() {
            if(IsInitialized)
                Controller.RefreshData();
        }
        public override void RefreshData() {
            RefreshHierarchy();
            UpdateRoot();
        }
        protected override void OnOriginListChangedOverride() {
            Controller.RefreshData();
        }
        /// <summary>
        /// Rebuilds both maps from scratch. Every source item gets a ParentMap entry, null when it
        /// has no parent. ChildrenMap holds only items that have children, listed in source order.
        /// </summary>
        void RefreshHierarchy() {
            ChildrenMap.Clear();
            ParentMap.Clear();
            var getParent = GetSelfReferenceAccessor(OriginSource, KeyMember, ParentMember);
            foreach(var item in OriginSource) {
                var parentItem = getParent(item);
                if(parentItem != null)
                    ChildrenMap
                        .GetOrAdd(parentItem, () => new List<object>())
                        .Add(item);
                ParentMap[item] = parentItem;
            }
        }
        /// <summary>
        /// Indexes items by key once, then resolves a parent by looking up its ParentMember value
        /// in that index. A parent key with no matching item gives null, so that item counts as
        /// parentless. Duplicate keys make ToDictionary throw.
        /// </summary>
        static Func<object, object> GetSelfReferenceAccessor(IEnumerable<object> source, string keyMemberPath, string parentMemberPath) {
            var keysMap = source
                .Select(x => Tuple.Create(GetKey(x, keyMemberPath), x))
                .ToDictionary(x => x.Item1, x => x.Item2);
            return item => GetParentKey(item, parentMemberPath)
                .With(x => keysMap.GetValueOrDefault(x));
        }
        static object GetKey(object item, string keyMember) {
            var key = PropertyDescriptorHelper.TryGetMemberValue(item, keyMember);
            // When the key can't be read or is null, the item itself is its key.
            return key.Match(x => x, item) ?? item;
        }
        static object GetParentKey(object item, string parentMember) {
            var parentKey = PropertyDescriptorHelper.TryGetMemberValue(item, parentMember);
            return parentKey.GetValueOrDefault(null);
        }
        void UpdateRoot() {
            RootsCollection = ChooseRoots(OriginSource, x => ParentMap[x], x => GetChildrenList(x));
        }
        /// <summary>
        /// Picks one root per connected group. A parentless item gets int.MaxValue added to its
        /// score, and ties break on child count. For example, a parentless item with 2 children
        /// scores 2147483649 and beats a child item with 5 children, which scores 5. Each chosen
        /// root's whole group is then removed, so a group whose parents form a cycle still gets a
        /// root.
        /// </summary>
        static object[] ChooseRoots(IEnumerable<object> source, Func<object, object> getParent, Func<object, List<object>> getChildren) {
            var set = new HashSet<object>(source);
            var result = new List<object>();
            while(set.Any()) {
                var root = set.MaxBy(x => getParent(x) == null ? (long)int.MaxValue + getChildren(x).Count : getChildren(x).Count);
                result.Add(root);
                set.ExceptWith(ExtractConnectedElements(root, getParent, getChildren));
            }
            return result.ToArray();
        }
        /// <summary>
        /// Depth-first walk that follows both parent and child links, collecting every element
        /// connected to root.
        /// </summary>
        static IEnumerable<object> ExtractConnectedElements(object root, Func<object, object> getParent, Func<object, IEnumerable<object>> getChildren) {
            var stack = new Stack<object>();
            var viewedElements = new HashSet<object>();
            stack.Push(root);
            while(stack.Any()) {
                var current = stack.Pop();
                if(!viewedElements.Contains(current))
                    viewedElements.Add(current);
                var parent = getParent(current);
                if(parent != null && !viewedElements.Contains(parent))
                    stack.Push(parent);
                getChildren(current).Where(x => !viewedElements.Contains(x)).ForEach(stack.Push);
            }
            return viewedElements.ToArray();
        }
        public override IEnumerable<object> FindPath(object item) {
            // Items absent from the source at the last refresh have no path.
            if(!ParentMap.ContainsKey(item))
                return null;
            var result = new List<object>();
            var current = item;
            // Climbs ParentMap, inserting at the front. It stops at a chosen root even if that
            // root has a parent, so a root picked from a cycle starts the path. A repeated item
            // also ends the climb.
            while(current != null && !result.Contains(current)) {
                result.Insert(0, current);
                if(Roots.Contains(current))
                    break;
                current = ParentMap[current];
            }
            return result;
        }
        public override IEnumerable<object> GetChildren(object item) {
            return GetChildrenList(item);
        }
        List<object> GetChildrenList(object item) {
            // Items without children get a new empty list rather than null, since ChooseRoots
            // reads its Count.
            return ChildrenMap.GetValueOrDefault(item) ?? new List<object>();
        }
    }
}
