/*
 * Builds a small folder tree, hands it to a breadcrumb data controller through a property-bag
 * adapter, and for each command-line argument prints the path of the node that the argument
 * selects, then the completion paths that Navigate offers. The adapter keeps every member value in
 * one dictionary keyed by property name. Its three virtual hooks return null so that subclasses
 * can override them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using DevExpress.Xpf.Controls.Internal;

namespace BreadcrumbExample {
    /// <summary>
    /// A node of the sample tree; its Name and Children are the members that Main names in the
    /// adapter.
    /// </summary>
    public class Folder {
        /// <summary>
        /// The params array is copied into a new list, so a folder built with no children gets an
        /// empty list rather than null.
        /// </summary>
        public Folder(string name, params Folder[] children) {
            Name = name;
            Children = new List<Folder>(children);
        }
        public string Name { get; set; }
        public List<Folder> Children { get; set; }
    }
    /// <summary>
    /// The members are settable, and each change raises PropertyChanged, as a control's would.
    /// </summary>
    public class ExampleDataAdapter : IBreadcrumbDataAdapter {
        /// <summary>
        /// Shared backing store for all seven adapter properties; a property never set reads back
        /// as null.
        /// </summary>
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public event PropertyChangedEventHandler PropertyChanged;
        public string DisplayMember { get { return (string)Get(); } set { Set(value); } }
        public string ImageMember { get { return (string)Get(); } set { Set(value); } }
        public string HasChildMember { get { return (string)Get(); } set { Set(value); } }
        public string ChildMember { get { return (string)Get(); } set { Set(value); } }
        public string ParentMember { get { return (string)Get(); } set { Set(value); } }
        public string KeyMember { get { return (string)Get(); } set { Set(value); } }
        public IBreadcrumbChildSelector ChildSelector { get { return (IBreadcrumbChildSelector)Get(); } set { Set(value); } }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so reading DisplayMember looks up
        /// the key "DisplayMember".
        /// </summary>
        object Get([CallerMemberName] string name = null) {
            return values.GetValueOrDefault(name);
        }
        /// <summary>
        /// There is no equality check, so assigning the same value again still raises
        /// PropertyChanged for that name.
        /// </summary>
        void Set(object value, [CallerMemberName] string name = null) {
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public virtual string GetCustomDisplayText(object item) {
            return null;
        }
        public virtual ImageSource GetCustomImage(object item) {
            return null;
        }
        public virtual IEnumerable<object> QueryPath(IEnumerable<string> path) {
            return null;
        }
    }
    public static class Program {
        public static Folder[] CreateFolders() {
            return new[] {
                new Folder("Documents", new Folder("Reports", new Folder("2026")), new Folder("Recipes"), new Folder("Letters")),
                new Folder("Pictures")
            };
        }
        /// <summary>
        /// For each argument: the path of the node that SelectPath selects, then the paths that
        /// Navigate offers.
        /// </summary>
        public static void Main(string[] args) {
            // "Name" and "Children" tell the controller which Folder properties give each node's
            // text and its children.
            var controller = new BreadcrumbDataController(new ExampleDataAdapter { DisplayMember = "Name", ChildMember = "Children" });
            controller.EmptySelectionText = "(no selection)";
            controller.Source = CreateFolders();
            foreach(var path in args) {
                // "/" is the separator used to split the argument into node texts, and again when
                // GetPath joins the selected node's texts.
                controller.SelectPath(path, "/");
                Console.WriteLine(path + ": selected " + BreadcrumbDataController.GetPath(controller.SelectedNode, "/"));
                var pathNodes = controller.Navigate(path, "/");
                // A null result is printed as "parent path not found"; the tests expect
                // "Nowhere/x" to give null because "Nowhere" names no node.
                if(pathNodes == null)
                    Console.WriteLine("  parent path not found");
                else
                    pathNodes.ToList().ForEach(x => Console.WriteLine("  " + x.Path));
            }
        }
    }
}
