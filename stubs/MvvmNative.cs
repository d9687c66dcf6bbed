using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

// Stand-in for the helpers of the MVVM library that the library's files use: only the members
// that they call.
namespace DevExpress.Mvvm.Native {
    public static class EmptyArray<T> {
        public static readonly T[] Instance = new T[0];
    }
    public static class SetPropertyHelper {
        public static void Set<T>(ref T field, T value, Action changed) {
            if(EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            changed();
        }
    }
    /// <summary>
    /// The value read from an item's member, or none when the member could not be read.
    /// </summary>
    public struct MemberValue {
        readonly bool hasValue;
        readonly object value;
        public MemberValue(object value) {
            hasValue = true;
            this.value = value;
        }
        public TResult Match<TResult>(Func<object, TResult> some, TResult none) {
            return hasValue ? some(value) : none;
        }
        public object GetValueOrDefault(object fallback) {
            return hasValue ? value : fallback;
        }
    }
    public static class PropertyDescriptorHelper {
        /// <summary>
        /// A dotted path walks nested properties; a null item or path, or a property missing along
        /// the path, gives no value.
        /// </summary>
        public static MemberValue TryGetMemberValue(object item, string memberPath) {
            if(item == null || memberPath == null)
                return new MemberValue();
            var value = item;
            foreach(var name in memberPath.Split('.')) {
                var property = value == null ? null : TypeDescriptor.GetProperties(value).Find(name, false);
                if(property == null)
                    return new MemberValue();
                value = property.GetValue(value);
            }
            return new MemberValue(value);
        }
    }
    public static class NativeExtensions {
        public static TResult With<TInput, TResult>(this TInput input, Func<TInput, TResult> evaluator) where TInput : class where TResult : class {
            return input == null ? null : evaluator(input);
        }
        public static T[] YieldIfNotNullToArray<T>(this T item) {
            return item == null ? EmptyArray<T>.Instance : new[] { item };
        }
        /// <summary>
        /// The seed, next(seed) and so on, ending before the first item for which stop is true.
        /// </summary>
        public static IEnumerable<T> Unfold<T>(this T seed, Func<T, T> next, Func<T, bool> stop) {
            for(var item = seed; !stop(item); item = next(item))
                yield return item;
        }
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source) {
            return new ReadOnlyCollection<T>(source.ToList());
        }
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create) {
            TValue value;
            if(!dictionary.TryGetValue(key, out value))
                dictionary.Add(key, value = create());
            return value;
        }
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) {
            foreach(var item in source)
                action(item);
        }
    }
}
