using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace libmpv.Extensions
{
    public static class StringExtensions
    {
        public static readonly string Empty = string.Empty;

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool Any(this string value) => !string.IsNullOrEmpty(value);

        public static string TrimFast(this string value) => value?.Trim() ?? Empty;

        public static string TrimFast(this string value, params char[] trimChars) => value?.Trim(trimChars) ?? Empty;

        public static bool IsHttp(this string value) =>
            value != null && (value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase));

        public static string UnsafeSubstring(this string value, int startIndex, int length) => value.Substring(startIndex, length);

        public static int IndexOfAnyArray(this string value, string[] values) => IndexOfAnyArray(value, values, StringComparison.Ordinal);

        public static int IndexOfAnyArrayInsensitive(this string value, string[] values) => IndexOfAnyArray(value, values, StringComparison.OrdinalIgnoreCase);

        private static int IndexOfAnyArray(string value, string[] values, StringComparison comparison)
        {
            if (value == null)
                return -1;

            foreach (string item in values)
            {
                int index = value.IndexOf(item, comparison);

                if (index != -1)
                    return index;
            }

            return -1;
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int step, CancellationToken token)
        {
            int i = 0;

            foreach (T item in source)
            {
                if (token.IsCancellationRequested)
                    break;

                action(item, i);
                i += step;
            }
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken token)
        {
            foreach (T item in source)
            {
                if (token.IsCancellationRequested)
                    break;

                action(item);
            }
        }

        public static void ReplaceRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items, CancellationToken token)
        {
            collection.Clear();
            items.ForEachEnumerable(collection.Add, token);
        }

        public static long CurrentUnixTimestamp() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
