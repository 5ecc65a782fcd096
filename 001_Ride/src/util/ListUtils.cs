    /*
     * Two small list helpers: Swap exchanges two elements in place, and InList reports whether the
     * list contains at least one of the given values.
     */
    using System.Collections.Generic;
    using System.Linq;

    namespace Ride.util
    {
        public static class ListUtils
        {
            public static void Swap<T>(List<T> list, int i, int j)
            {
                var t = list[j];
                list[j] = list[i];
                list[i] = t;
            }

            public static bool InList<T>(List<T> list, params T[] objs)
            {
                // A null or empty objs gives false. Matching goes through List.Contains, so it
                // uses the element type's Equals.
                return objs != null && objs.Any(list.Contains);
            }
        }
    }
