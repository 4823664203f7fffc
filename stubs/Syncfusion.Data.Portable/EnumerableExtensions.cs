// Stand-in for Syncfusion's Syncfusion.Data.Extensions (Syncfusion.Data.Portable): ForEach over a
// typed sequence.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action on each item (on a copy, so the action may change the collection).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToList())
            {
                action(item);
            }
        }
    }
}
