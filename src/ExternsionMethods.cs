/*
 * Extension helpers: a JSON-style formatter for integer arrays, a Color to CSS rgba converter, and
 * an in-place Fisher–Yates shuffle over a whole list or a slice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace ProfQuizMobileXF
{
    public static class ExternsionMethods
    {
        public static string ToJsonArrayString(this int[] arr)
        {
            string s = "[";

            foreach (int i in arr)
            {
                s = s + i.ToString() + ",";
            }
            // The loop leaves a trailing comma, removed here; {1,2,3} becomes [1,2,3], while an
            // empty array leaves only [ and yields [].
            if (s.Length > 1)
                s = s.Substring(0, s.Length - 1);
            s = s + "]";

            return s;
        }

        //>> Color in Html Syntax umwandeln
        public static String HtmlColor(this Color color)
        {
            var r = (int)(color.R * 255);
            var g = (int)(color.G * 255);
            var b = (int)(color.B * 255);
            // The en-US culture keeps a decimal point in the alpha, whatever the device culture.
            return String.Format(CultureInfo.GetCultureInfo("en-US"), "rgba({0:0},{1:0},{2:0},{3:0.000})",
                                 r, g, b, color.A);
        }


        // >> RNG
        public static void Shuffle<T>(this IList<T> array)
        {
            // A new Random is created on each call.
            Shuffle<T>(array, new Random(), 0, array.Count);
        }

        public static void Shuffle<T>(this IList<T> array, Random rng, int first, int count)
        {
            int n = count;
            while (n > 1)
            {
                // k is drawn from 0 to n-1 before n shrinks, so each slot from first+count-1 down
                // to first+1 swaps with a random slot at or below it.
                int k = rng.Next(n);
                n--;
                T temp = array[n + first];
                array[n + first] = array[k + first];
                array[k + first] = temp;
            }
        }
    }
}
