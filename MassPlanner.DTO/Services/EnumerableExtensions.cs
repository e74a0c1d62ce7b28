using System;
using System.Collections.Generic;
using System.Linq;

namespace MassPlanner.DTO.Services
{
    public static class EnumerableExtensions
    {
        private static readonly Random rnd = new Random();

        /// <summary>
        /// Shuffles. A list (or array) is shuffled in place and returned, so a call whose result
        /// is dropped (e.g. shuffling a campaign's posts) still reorders it; any other sequence is
        /// copied into a new shuffled list.
        /// </summary>
        public static IEnumerable<T> Randomize<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            lock (rnd)
            {
                for (int i = list.Count - 1; i > 0; i--)
                {
                    int j = rnd.Next(i + 1);
                    if (j == i) continue;
                    var temp = list[i];
                    list[i] = list[j];
                    list[j] = temp;
                }
            }
            return list;
        }

        /// <summary>
        /// Splits a list typed by the user (commas, semicolons or new lines) into trimmed, non-empty
        /// entries; null gives an empty array.
        /// </summary>
        public static string[] GetStringArray(this string text)
        {
            if (text == null) return new string[0];
            return text.Split(new[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0)
                .ToArray();
        }
    }
}
