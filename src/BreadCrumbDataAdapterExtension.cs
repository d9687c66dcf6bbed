/*
 * Reads breadcrumb item data through an IBreadcrumbDataAdapter. The adapter's custom callbacks are
 * tried first, and then the member paths it names are read from each item.
 * GetHierarchyChildrenAccessor builds the child lookup for the hierarchy provider: ChildSelector
 * takes precedence over ChildMember, and the lookup never returns a null sequence.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;

namespace DevExpress.Xpf.Controls.Internal {
    public static class BreadCrumbDataAdapterExtension {
        /// <summary>
        /// A non-null custom image wins; otherwise the ImageMember value is converted by
        /// ImageEditStrategy.
        /// </summary>
        public static ImageSource GetImage(this IBreadcrumbDataAdapter dataAdapter, object item) {
            return dataAdapter.GetCustomImage(item)
                   ?? GetMemberValue(item, dataAdapter.ImageMember, value => ImageEditStrategy.GetImageFromData(value));
        }
        public static string GetDisplayText(this IBreadcrumbDataAdapter dataAdapter, object item) {
            var customText = dataAdapter.GetCustomDisplayText(item);
            if(customText != null)
                return customText;
            // With no DisplayMember, the item's own ToString is the text. A DisplayMember whose
            // value is null gives null text.
            return dataAdapter.DisplayMember == null 
                ? item.ToString() 
                : GetMemberValue(item, dataAdapter.DisplayMember, value => value?.ToString());
        }
        public static bool? HasChildren(this IBreadcrumbDataAdapter dataAdapter, object item) {
            return GetMemberValue(item, dataAdapter.HasChildMember, value => value as bool?);
        }
        /// <summary>
        /// The result is default(T) when TryGetMemberValue yields no value. So HasChildren gives
        /// null for a missing member and for a non-bool value.
        /// </summary>
        static T GetMemberValue<T>(object item, string memberPath, Func<object, T> getValue) {
            return PropertyDescriptorHelper.TryGetMemberValue(item, memberPath).Match(getValue, default(T));
        }
        public static HierarchyChildrenAccessor GetHierarchyChildrenAccessor(this IBreadcrumbDataAdapter dataAdapter) {
            if(dataAdapter.ChildSelector != null)
                return new HierarchyChildrenAccessor(item =>
                        dataAdapter.ChildSelector.SelectChildren(item)
                        ?? EmptyArray<object>.Instance);
            if(dataAdapter.ChildMember != null)
                return new HierarchyChildrenAccessor(item =>
                        GetMemberValue(item, dataAdapter.ChildMember, value => value as IEnumerable<object>)
                        ?? EmptyArray<object>.Instance);
            return new HierarchyChildrenAccessor(item => EmptyArray<object>.Instance);
        }
    }
}
