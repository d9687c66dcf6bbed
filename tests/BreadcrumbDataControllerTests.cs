/*
 * xUnit tests that drive BreadcrumbDataController through ExampleDataAdapter and the folder tree
 * from Program. They cover browsing a plain list, child members, a child selector and key/parent
 * members. They also cover selecting and finding by item, item list and path, Navigate completion,
 * and how source, adapter and item changes rebuild the tree or update node values. Create, Texts
 * and Selected keep the assertions short, and Selected renders the selection as a "/"-joined path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using BreadcrumbExample;
using DevExpress.Xpf.Controls.Internal;
using Xunit;

namespace BreadcrumbTests {
    /// <summary>
    /// Its setters raise nothing, so a test changes a property and then calls Raise to fire
    /// PropertyChanged by hand.
    /// </summary>
    public class Item : INotifyPropertyChanged {
        public string Name { get; set; }
        public object Id { get; set; }
        public object ParentId { get; set; }
        public Item Parent { get; set; }
        public List<Item> Children { get; set; }
        public ImageSource Image { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void Raise(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// With no DisplayMember set, node texts fall back to this, giving "item A".
        /// </summary>
        public override string ToString() {
            return "item " + Name;
        }
    }
    /// <summary>
    /// Overrides the hooks for one chosen item and one chosen path only; every other item and path
    /// gets null, which means "use the members".
    /// </summary>
    class CustomAdapter : ExampleDataAdapter {
        public object CustomItem { get; set; }
        public ImageSource CustomImage { get; set; }
        public IEnumerable<object> QueriedItems { get; set; }
        public override string GetCustomDisplayText(object item) {
            return item == CustomItem ? "custom" : null;
        }
        public override ImageSource GetCustomImage(object item) {
            return item == CustomItem ? CustomImage : null;
        }
        public override IEnumerable<object> QueryPath(IEnumerable<string> path) {
            // Only the exact joined path "query" returns QueriedItems, so SelectPath("query")
            // bypasses text matching.
            return string.Join("/", path) == "query" ? QueriedItems : null;
        }
    }
    class LastChildSelector : IBreadcrumbChildSelector {
        public IEnumerable<object> SelectChildren(object item) {
            // Skip(Count - 1) keeps only the last child; for Documents, 3 - 1 = 2 are skipped,
            // leaving Letters.
            return ((Folder)item).Children.Skip(((Folder)item).Children.Count - 1);
        }
    }
    public class BreadcrumbDataControllerTests {
        /// <summary>
        /// The adapter is handed in first, and Source and EmptySelectionText are then set by the
        /// object initializer.
        /// </summary>
        static BreadcrumbDataController Create(ExampleDataAdapter adapter, IEnumerable<object> source) {
            return new BreadcrumbDataController(adapter) { Source = source, EmptySelectionText = "none" };
        }
        /// <summary>
        /// A CustomAdapter is used here so that a test can later set QueriedItems on it.
        /// </summary>
        static BreadcrumbDataController CreateFolders(out Folder[] folders) {
            folders = Program.CreateFolders();
            return Create(new CustomAdapter { DisplayMember = "Name", ChildMember = "Children" }, folders);
        }
        static string[] Texts(IEnumerable<BreadcrumbNode> nodes) {
            return nodes.Select(x => x.Text).ToArray();
        }
        static string Selected(BreadcrumbDataController controller) {
            return BreadcrumbDataController.GetPath(controller.SelectedNode, "/");
        }
        [Fact]
        public void BrowsePlainListTextsAndImages() {
            var image = new ImageSource();
            var a = new Item { Name = "A", Image = image };
            var b = new Item { Name = "B" };
            var adapter = new CustomAdapter { CustomItem = b, CustomImage = new ImageSource() };
            var controller = Create(adapter, new[] { a, b });
            Assert.Equal(new[] { "item A", "custom" }, Texts(controller.RootNode.ChildNodes));
            // Setting members raises adapter PropertyChanged, which rebuilds the provider, so the
            // nodes are read again from RootNode.
            adapter.DisplayMember = "Name";
            adapter.ImageMember = "Image";
            var nodes = controller.RootNode.ChildNodes.ToArray();
            Assert.Equal(new[] { "A", "custom" }, Texts(nodes));
            Assert.Same(image, nodes[0].Image);
            // B has no Image value, yet it gets the custom image, and A's custom text is null, so
            // its member text "A" shows.
            Assert.Same(adapter.CustomImage, nodes[1].Image);
            Assert.Empty(nodes[0].ChildNodes);
        }
        [Fact]
        public void BrowseHierarchyByChildMemberAndChildSelector() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            var documents = controller.RootNode.ChildNodes.First();
            Assert.Equal(new[] { "Documents", "Pictures" }, Texts(controller.RootNode.ChildNodes));
            Assert.Equal(new[] { "Reports", "Recipes", "Letters" }, Texts(documents.ChildNodes));
            Assert.Equal(new[] { true, false }, controller.RootNode.ChildNodes.Select(x => x.HasChildren));
            ((ExampleDataAdapter)controller.DataAdapter).ChildSelector = new LastChildSelector();
            Assert.Equal(new[] { "Letters" }, Texts(controller.RootNode.ChildNodes.First().ChildNodes));
        }
        [Fact]
        public void BrowseSelfReferenceByKeyAndParentMember() {
            // The items are not in tree order. R has no ParentId and becomes the single root, A
            // and B (ParentId 1) are its children in source order, and C sits under A.
            var source = new[] {
                new Item { Name = "A", Id = 2, ParentId = 1 },
                new Item { Name = "R", Id = 1 },
                new Item { Name = "C", Id = 4, ParentId = 2 },
                new Item { Name = "B", Id = 3, ParentId = 1 }
            };
            var controller = Create(new ExampleDataAdapter { DisplayMember = "Name", KeyMember = "Id", ParentMember = "ParentId" }, source);
            var root = controller.RootNode.ChildNodes.Single();
            Assert.Equal("R", root.Text);
            Assert.Equal(new[] { "A", "B" }, Texts(root.ChildNodes));
            Assert.Equal(new[] { "C" }, Texts(root.ChildNodes.First().ChildNodes));
            controller.SelectItem(source[2]);
            Assert.Equal("R/A/C", Selected(controller));
        }
        [Fact]
        public void SelfReferenceGroupUnderParentCycleGivesOneRoot() {
            // C1 and C2 are each other's parent, forming a cycle. Y's parent is C1, and Y1 to Y3
            // hang under Y. The test expects Y to be the only root and the cycle items not to show
            // as roots.
            var source = new[] { "C1:C2", "C2:C1", "Y:C1", "Y1:Y", "Y2:Y", "Y3:Y" }
                .Select(x => new Item { Name = x.Split(':')[0], Id = x.Split(':')[0], ParentId = x.Split(':')[1] })
                .ToArray();
            var controller = Create(new ExampleDataAdapter { DisplayMember = "Name", KeyMember = "Id", ParentMember = "ParentId" }, source);
            Assert.Equal(new[] { "Y" }, Texts(controller.RootNode.ChildNodes));
        }
        [Fact]
        public void SelectSetsSelectedNode() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            var documents = folders[0];
            controller.SelectItem(documents.Children[0]);
            Assert.Equal("Documents/Reports", Selected(controller));
            controller.SelectNode(controller.RootNode.ChildNodes.Last());
            Assert.Equal("Pictures", Selected(controller));
            // The items are given from the top down, so the last item decides the selection.
            controller.SelectItems(new object[] { documents, documents.Children[1] });
            Assert.Equal("Documents/Recipes", Selected(controller));
            // Lower-case segments and a trailing separator still select Documents/Letters.
            controller.SelectPath("documents/letters/", "/");
            Assert.Equal("Documents/Letters", Selected(controller));
            ((CustomAdapter)controller.DataAdapter).QueriedItems = new object[] { documents, documents.Children[0].Children[0] };
            controller.SelectPath("query", "/");
            Assert.Equal("Documents/2026", Selected(controller));
        }
        [Fact]
        public void SelectUnknownGivesEmptySelectionThatFollowsItsText() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            controller.SelectItem(new Folder("Elsewhere"));
            Assert.True(controller.IsEmptySelection);
            // A path whose first segment matches but whose second doesn't also ends in the empty
            // selection, not at Documents.
            controller.SelectPath("Documents/Nowhere", "/");
            Assert.True(controller.IsEmptySelection);
            var changed = new List<string>();
            controller.SelectedNode.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The same empty node stays selected and raises exactly one "Text" change carrying the
            // new text.
            controller.EmptySelectionText = "Select a folder";
            Assert.Equal("Select a folder", controller.SelectedNode.Text);
            Assert.Equal(new[] { "Text" }, changed);
        }
        [Fact]
        public void FindLeavesSelection() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            controller.SelectItem(folders[1]);
            var selected = controller.SelectedNode;
            Assert.Equal("Documents/Reports/2026", BreadcrumbDataController.GetPath(controller.FindItem(folders[0].Children[0].Children[0]), "/"));
            Assert.Equal("Documents/Letters", BreadcrumbDataController.GetPath(controller.FindItems(new object[] { folders[0], folders[0].Children[2] }), "/"));
            Assert.Equal("Documents/Recipes", BreadcrumbDataController.GetPath(controller.FindPath("Documents/Recipes", "/"), "/"));
            // Unlike SelectItem, an unknown item gives null here instead of the empty node.
            Assert.Null(controller.FindItem(new Folder("Elsewhere")));
            Assert.Same(selected, controller.SelectedNode);
        }
        [Fact]
        public void FindItemInHierarchyClimbsParentMemberAndStopsOnRepeat() {
            var top = new Item { Name = "Top" };
            var child = new Item { Name = "Child", Parent = top };
            var leaf = new Item { Name = "Leaf", Parent = child };
            // The items are linked only by their Parent member and their Children are null, so
            // finding Leaf climbs Leaf to Child to Top.
            var controller = Create(new ExampleDataAdapter { DisplayMember = "Name", ChildMember = "Children", ParentMember = "Parent" }, new[] { top });
            Assert.Equal("Top/Child/Leaf", BreadcrumbDataController.GetPath(controller.FindItem(leaf), "/"));
            // This makes a Parent cycle; the result is unchanged because climbing stops at an item
            // it has already seen.
            top.Parent = leaf;
            Assert.Equal("Top/Child/Leaf", BreadcrumbDataController.GetPath(controller.FindItem(leaf), "/"));
        }
        [Fact]
        public void NavigateListsMatchingChildrenWithTheirPaths() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            // "re" matches Reports and Recipes but not Letters, so matching is a case-insensitive
            // prefix on the last segment.
            Assert.Equal(new[] { "Documents/Reports", "Documents/Recipes" }, controller.Navigate("Documents/re", "/").Select(x => x.Path));
            // A trailing separator leaves an empty filter, so every child of Documents is offered.
            Assert.Equal(new[] { "Reports", "Recipes", "Letters" }, controller.Navigate("Documents/", "/").Select(x => x.Text));
            Assert.Equal(new[] { "Pictures" }, controller.Navigate("p", "/").Select(x => x.Path));
            Assert.Null(controller.Navigate("Nowhere/x", "/"));
        }
        [Fact]
        public void UpdatesRebuildTreeAndKeepSelectionWhileItemIsThere() {
            var a = new Item { Name = "A" };
            var b = new Item { Name = "B" };
            var source = new ObservableCollection<Item> { a };
            var adapter = new ExampleDataAdapter { DisplayMember = "Name" };
            // The first source is an array holding both items; the selection made in it is carried
            // over when Source switches to the observable list that holds only a.
            var controller = Create(adapter, new[] { a, b });
            controller.SelectItem(a);
            controller.Source = source;
            Assert.Equal(new[] { "A" }, Texts(controller.RootNode.ChildNodes));
            // Adding b to the observable source makes the controller rebuild, so RootNode shows
            // both items.
            source.Add(b);
            Assert.Equal(new[] { "A", "B" }, Texts(controller.RootNode.ChildNodes));
            adapter.DisplayMember = null;
            Assert.Equal(new[] { "item A", "item B" }, Texts(controller.RootNode.ChildNodes));
            Assert.Equal("item A", Selected(controller));
            var root = controller.RootNode;
            // Refreshing builds a new root node but keeps the selection, because a is still in the
            // source.
            controller.RefreshData();
            Assert.NotSame(root, controller.RootNode);
            Assert.Equal("item A", Selected(controller));
            // Once a leaves the source, the selection falls back to the empty node.
            source.Remove(a);
            Assert.Equal(new[] { "item B" }, Texts(controller.RootNode.ChildNodes));
            Assert.True(controller.IsEmptySelection);
        }
        [Fact]
        public void DataInitPostponesUpdatesAndRunsTheHeaviestOnce() {
            Folder[] folders;
            var controller = CreateFolders(out folders);
            var adapter = (ExampleDataAdapter)controller.DataAdapter;
            var root = controller.RootNode;
            controller.BeginDataInit();
            // Locks nest: the changes below are held back, the first EndDataInit leaves the same
            // root, and only the second runs one rebuild.
            controller.BeginDataInit();
            adapter.ChildMember = null;
            controller.Source = folders[0].Children;
            controller.RefreshData();
            controller.EndDataInit();
            Assert.Same(root, controller.RootNode);
            controller.EndDataInit();
            // With ChildMember cleared, the rebuilt provider is a plain list over the Documents
            // children.
            Assert.IsType<BreadcrumbPlainListDataProvider>(controller.DataProvider);
            Assert.Equal(new[] { "Reports", "Recipes", "Letters" }, Texts(controller.RootNode.ChildNodes));
        }
        [Fact]
        public void ItemChangesUpdateTextOrRebuildTree() {
            var child = new Item { Name = "Child" };
            var item = new Item { Name = "A", Children = new List<Item>() };
            var controller = Create(new ExampleDataAdapter { DisplayMember = "Name", ChildMember = "Children" }, new[] { item });
            var node = controller.RootNode.ChildNodes.Single();
            item.Name = "B";
            item.Raise("Name");
            // A Name change updates the existing node in place, so the same node object shows "B".
            Assert.Equal("B", node.Text);
            item.Children = new List<Item> { child };
            item.Raise("Children");
            // A Children change rebuilds the tree, so the new children are read through a fresh
            // RootNode rather than the old node.
            Assert.Equal(new[] { "Child" }, Texts(controller.RootNode.ChildNodes.Single().ChildNodes));
        }
    }
}
