using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm.Native;

// Stand-in for the list helpers of the data library that the library's files use: only the
// members that they call, carried by the framework's observable and binding lists.
namespace DevExpress.Data.Helpers {
    public enum ItemPropertyNotificationMode {
        False
    }
    /// <summary>
    /// A list of an enumerable's items that follows the enumerable's CollectionChanged, if it has
    /// one, and raises its own as a Reset.
    /// </summary>
    public class EnumerableObservableWrapper<T> : ObservableCollection<T> {
        public EnumerableObservableWrapper(IEnumerable source) : base(source.Cast<T>()) {
            var notifier = source as INotifyCollectionChanged;
            if(notifier != null)
                notifier.CollectionChanged += (sender, e) => {
                    Items.Clear();
                    source.Cast<T>().ForEach(Items.Add);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                };
        }
    }
    /// <summary>
    /// An IBindingList over a list, raising ListChanged as a Reset when the list raises
    /// CollectionChanged.
    /// </summary>
    public class BindingListAdapterBase : BindingList<object> {
        BindingListAdapterBase(IList<object> list) : base(list) {
            var notifier = list as INotifyCollectionChanged;
            if(notifier != null)
                notifier.CollectionChanged += (sender, e) => ResetBindings();
        }
        public static IBindingList CreateFromList(IList list, ItemPropertyNotificationMode mode) {
            return new BindingListAdapterBase(list as IList<object> ?? new EnumerableObservableWrapper<object>(list));
        }
    }
}
