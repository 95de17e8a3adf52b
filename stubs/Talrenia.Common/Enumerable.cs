// Stand-in for the maker's Talrenia.Common library: holds only what Talrenia.CodeMaintenance calls.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talrenia.Common.Enumerable.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        /// <summary>
        /// Reads the whole sequence into a list. Taking no cancellation token makes this the
        /// better overload beside System.Linq's, so calls stay unambiguous.
        /// </summary>
        public static async Task<List<T>> ToListAsync<T>(this IAsyncEnumerable<T> source)
        {
            List<T> list = new List<T>();
            await foreach (T item in source)
            {
                list.Add(item);
            }
            return list;
        }
    }
}
