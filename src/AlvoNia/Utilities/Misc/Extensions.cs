/*
 * Extension methods shared across the project.
 */
using System;
using System.Collections.Generic;

namespace AlvoNia.Utilities.Misc
{
    internal static class Extensions
    {
        public static System.Random random = new Random();

        /// <summary>
        /// Shuffles in place by swapping each position, from the end backward, with a random index
        /// at or below it; lists of zero or one item are left unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                var k = random.Next(n + 1);
                (list[n], list[k]) = (list[k], list[n]);
            }
        }
    }
}
