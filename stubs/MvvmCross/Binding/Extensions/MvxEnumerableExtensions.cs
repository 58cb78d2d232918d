// Stand-in for MvvmCross Binding: counting and indexing a non-generic IEnumerable
// (MvvmCross.Binding.Extensions.MvxEnumerableExtensions).
using System.Collections;

namespace MvvmCross.Binding.Extensions
{
    public static class MvxEnumerableExtensions
    {
        public static int Count(this IEnumerable items)
        {
            if (items == null)
                return 0;
            if (items is ICollection collection)
                return collection.Count;
            var count = 0;
            var enumerator = items.GetEnumerator();
            while (enumerator.MoveNext())
                count++;
            return count;
        }

        public static object ElementAt(this IEnumerable items, int position)
        {
            if (items == null)
                return null;
            if (items is IList list)
                return list[position];
            var enumerator = items.GetEnumerator();
            for (var i = 0; i <= position; i++)
            {
                if (!enumerator.MoveNext())
                    throw new ArgumentOutOfRangeException(nameof(position));
            }
            return enumerator.Current;
        }

    }
}
