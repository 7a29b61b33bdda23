using System;

namespace System.Collections.Generic
{
    public static class IEnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (T value in enumerable)
            {
                if (predicate(value))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }
    }
}
