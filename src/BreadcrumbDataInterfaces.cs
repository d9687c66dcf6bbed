using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace DevExpress.Xpf.Controls.Internal {
    /// <summary>
    /// Handed in by the control. Any PropertyChanged rebuilds the controller's data provider. A null
    /// custom text or image means "use the members"; a null QueryPath leaves the path to the node
    /// texts.
    /// </summary>
    public interface IBreadcrumbDataAdapter : INotifyPropertyChanged {
        string DisplayMember { get; }
        string ImageMember { get; }
        string HasChildMember { get; }
        string ChildMember { get; }
        string ParentMember { get; }
        string KeyMember { get; }
        IBreadcrumbChildSelector ChildSelector { get; }
        string GetCustomDisplayText(object item);
        ImageSource GetCustomImage(object item);
        /// <summary>
        /// The items from the top down to the one that the path names.
        /// </summary>
        IEnumerable<object> QueryPath(IEnumerable<string> path);
    }
    public interface IBreadcrumbChildSelector {
        IEnumerable<object> SelectChildren(object item);
    }
    public delegate IEnumerable<object> HierarchyChildrenAccessor(object item);
    public interface IBreadcrumbDataProvider {
        IEnumerable<object> OriginSource { get; set; }
        IEnumerable<object> Roots { get; }
        IEnumerable<object> FindPath(object item);
        IEnumerable<object> GetChildren(object item);
        void RefreshData();
        void Destroy();
    }
}
