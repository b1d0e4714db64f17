using System;
using System.Collections.Generic;

namespace ZalvoTo.Libreria
{
    /// <summary>
    /// Helpers for plain arrays. Append replaces the caller's array through ref. RemoveAt and
    /// RemoveLast instead return a new array and leave the passed one as it was.
    /// </summary>
    [CLSCompliant(true)]
    public static class Array
    {
        /// <summary>
        /// this will append another array to the end of this array
        /// </summary>
        /// <param name="vector">the array to append to the end of this array</param>
        public static void Append<T>(ref T[] array, T[] vector)
        {
            int l = array.Length;
            // Resize allocates a new array and copies into it, so each call costs the full length.
            // The ref parameter is what hands the new array back.
            System.Array.Resize(ref array, l + vector.Length);
            vector.CopyTo(array, l);
        }

        public static void Append<T>(ref T[] array, T element)
        {
            System.Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = element;
        }

        public static T[] RemoveAt<T>(ref T[] array, int index)
        {
            // The result is one element shorter: [a, b, c] with index 1 gives [a, c]. An empty
            // array makes the size -1, which throws.
            T[] result = new T[array.Length - 1];
            if (index > 0)
                System.Array.Copy(array, 0, result, 0, index);
            if (index < array.Length - 1)
                System.Array.Copy(array, index + 1, result, index, array.Length - index - 1);
            return result;
        }

        public static T[] RemoveLast<T>(ref T[] array)
        {
            return RemoveAt(ref array, array.Length - 1);
        }

        /// <summary>
        /// Return array with elements from enum
        /// </summary>
        public static int[] GetEnumValues<T>() where T : struct, IConvertible
        {
            System.Array values = System.Enum.GetValues(typeof(T));
            int[] result = new int[values.Length];

            int i = 0;
            // Unboxing each value to int works only for enums whose underlying type is int. Other
            // underlying types throw InvalidCastException.
            foreach (int value in values)
            {
                result[i] = value;
                i++;
            }

            return result;
        }

        public static bool InArray(System.Array array, object value)
        {
            bool result = false;
            foreach (object obj in array)
            {
                // Uses Equals on the stored element. A null element throws, and a boxed 1 does not
                // match a boxed 1L.
                if (obj.Equals(value))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }


        /// <summary>
        /// Half-open range: Min is included and Max excluded. So Count is Max - Min, and adjacent
        /// intervals share a bound.
        /// </summary>
        public class Interval
        {
            private int _min;
            private int _max;
            
            public int Min
            {
                get { return _min; }
            }

            public int Max
            {
                get { return _max; }
            }

            public int Count
            {
                get { return _max - _min; }
            }

            public Interval(int min, int max)
            {
                _min = min;
                _max = max;
            }
        }

        /// <summary>
        /// Ritorna un array che divide il totale in intervalli di uguale lunghezza.
        /// Se il totale non è un multiplo esatto della della lunghezza, l'ultimo intervallo avrà
        /// una lunghezza inferiore.
        /// </summary>
        public static Interval[] SplitIntervals(int total, int length)
        {
            // Example with total 25 and length 10: q = 2 and r = 5, so q becomes 3 and the result
            // is [0,10), [10,20), [20,25). A total of 0 gives an empty array; a length of 0 throws
            // DivideByZeroException.
            int q = total / length;
            int r = total % length;
            if (r > 0) q++;
            Interval[] result = new Interval[q];

            int inizio = 0, fine = 0;
            for (int i = 0; i < q; i++)
            {
                inizio = fine;
                fine = inizio + length;
                Interval interval = new Interval(inizio, fine);
                result[i] = interval;
            }
            // The loop made the last interval full length; here it is cut to the remainder.
            if (r > 0)
            {
                fine = inizio+r;
                result[q-1] =  new Interval(inizio, fine);
            }
            return result;
        }

        public static void SwapList<T>(System.Collections.Generic.IList<T> list, int index1, int index2)
        {
            T tmp = list[index1];
            list[index1] = list[index2];
            list[index2] = tmp;
        }


        public class Generic<T>
        {
            // We need this field to store our data in
            private T[] array;

            public Generic() { this.array = null; }
            /// <summary>
            /// Until Resize runs, the backing array is null and the indexer throws. Resize discards
            /// existing contents.
            /// </summary>
            public Generic(int length) : this() { Resize(length); }

            // Allocates a new array of the given length
            public void Resize(int length) { this.array = new T[length]; }

            // Create an indexer so  can access our private data
            public T this[int i]
            {
                get { return this.array[i]; }
                set { this.array[i] = value; }
            }
        }

    }
}
