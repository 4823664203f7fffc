// Stand-in for Syncfusion's Syncfusion.DataSource.Extensions (Syncfusion.DataSource.Portable):
// GroupResult, ForEach over a collection and ToList of an untyped sequence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>
    /// A group made by DataSource (see Syncfusion.DataSource.GroupResult).
    /// </summary>
    public class GroupResult : Syncfusion.DataSource.GroupResult
    {
        internal GroupResult(object key)
            : base(key)
        {
        }
    }

    public static class DataSourceExtensions
    {
        /// <summary>
        /// Runs the action on each item of an untyped sequence (such as DataSource.Items).
        /// </summary>
        public static void ForEach(this IEnumerable source, Action<object> action)
        {
            foreach (var item in source.Cast<object>().ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// Runs the action on each item of the collection (on a copy, so the action may change it).
        /// </summary>
        public static void ForEach<T>(this ObservableCollection<T> source, Action<T> action)
        {
            foreach (var item in source.ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// The items of an untyped sequence (such as GroupResult.Items) as a list of T.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable source)
        {
            return source.Cast<T>().ToList();
        }
    }
}
