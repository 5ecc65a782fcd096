    /*
     * A mutable two-value holder: IsEmpty is true only when both values are null, and Clear resets
     * both to their type defaults.
     */
    namespace Ride.util
    {
        public class Pair<D1, D2>
        {
            public D1 First { set; get; }
            public D2 Second { set; get; }

            public Pair(D1 first, D2 second)
            {
                First = first;
                Second = second;
            }

            public Pair()
            {
                
            }

            public bool IsEmpty()
            {
                // For a value-type argument, the null comparison is always false. After Clear, a
                // Pair<int, string> holds 0 and null, so IsEmpty returns false.
                return First == null && Second == null;
            }

            public void Clear()
            {
                First = default(D1);
                Second = default(D2);
            }
        }
    }
