/*
 * Integer helpers for rounding through decimal, max and min over arguments, and random numbers
 * from one shared generator seeded from a new Guid's hash.
 */
using System;
using System.Linq;

namespace ZalvoTo.Libreria
{
    [System.CLSCompliant(true)]
    public static class Integer
    {
        private static Random _random = new Random(Guid.NewGuid().GetHashCode());

        public static int Floor(object value)
        {
            return Libreria.Convert.ToInt(Math.Floor(Libreria.Convert.ToDecimal(value)));
        }

        public static int Ceiling(object value)
        {
            return Libreria.Convert.ToInt(Math.Ceiling(Libreria.Convert.ToDecimal(value)));
        }

        /// <summary>
        /// Math.Round on a decimal rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public static int Round(object value)
        {
            return Libreria.Convert.ToInt(Math.Round(Libreria.Convert.ToDecimal(value), 0));
        }

        /// <summary>
        /// LINQ Max and Min throw InvalidOperationException when called with no values.
        /// </summary>
        public static int Max(params int[] values)
        {
            return values.Max();
        }

        public static int Min(params int[] values)
        {
            return values.Min();
        }

        public static int GetRandom(int max, int min = 0)
        {
            // The result falls in [min, max): GetRandom(10, 5) returns 5 to 9. If max is less than
            // min, Next throws. Random is not thread-safe, so the calls take turns.
            lock (_random)
                return (_random.Next(max - min) + min);
        }
        /// <summary>
        /// Returns 0 to 10^number − 1, so number 3 gives 0 to 999.
        /// </summary>
        public static int GetRandomDigit(int number)
        {
            int tot = ZalvoTo.Libreria.Convert.ToInt(Math.Pow(10, number));
            return Integer.GetRandom(tot);
        }


    }
}
