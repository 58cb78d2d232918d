/*
 * Combines the hash codes of a list's elements in order, so equal elements in the same order give
 * equal results. A null or empty list gives 0.
 */
namespace Pelmerel.Mobile.DeltaMasterLight.Core.Extensions;

public static class ListExtensions
{
    public static int GetSequenceHashCode<T>(this IList<T> sequence)
    {
        const int modifier = 397;

        var hashCode = 0;
        if (sequence == null)
        {
            return hashCode;
        }

        for (var i = 0; i < sequence.Count; i++)
        {
            var elementHashCode = sequence[i].GetHashCode();
            if (i == 0)
            {
                hashCode = elementHashCode;
            }
            else
            {
                unchecked
                {
                    // Multiplication binds tighter than XOR. For [1, 2] of int, this gives 1 * 397
                    // ^ 2 = 399. Unchecked lets the product wrap instead of throwing on overflow.
                    hashCode = hashCode * modifier ^ elementHashCode;
                }
            }
        }

        return hashCode;
    }
}
