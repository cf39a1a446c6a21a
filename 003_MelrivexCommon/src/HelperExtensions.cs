using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Melrivex.Common
{
    public static class HelperExtensions
    {
        /// <summary>True for a null or empty sequence.</summary>
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        public static bool IsNullOrZero(this int? value)
        {
            return value == null || value == 0;
        }

        public static bool IsNullOrZero(this int value)
        {
            return value == 0;
        }

        public static DateTime SQLToDate(this string value)
        {
            return DateConv.SQLToDate(value);
        }

        /// <summary>Inclusive at both ends.</summary>
        public static bool Between(this int value, int low, int high)
        {
            return value >= low && value <= high;
        }

        /// <summary>
        /// The [Description] of the first declared member with this value, or its name when it has
        /// none (so later aliases of a value never change the text).
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .OrderBy(f => f.MetadataToken).FirstOrDefault(f => Equals(f.GetValue(null), value));
            if (field == null) return value.ToString();
            return field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name;
        }

        /// <summary>First letter of each word, upper-cased: "General Pool" gives "GP".</summary>
        public static string ConvertToAcronym(this string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return string.Empty;
            return new string(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpper(w[0])).ToArray());
        }

        /// <summary>One row per item, one column per public property in declaration order.</summary>
        public static object[,] To2DArray<T>(this IEnumerable<T> source)
        {
            var props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0).OrderBy(p => p.MetadataToken).ToArray();
            return source.To2DArray(props.Select(p => (Func<T, object>)(item => p.GetValue(item))).ToArray());
        }

        /// <summary>One row per item, one column per selector.</summary>
        public static object[,] To2DArray<T>(this IEnumerable<T> source, params Func<T, object>[] columns)
        {
            var items = source.ToList();
            var result = new object[items.Count, columns.Length];
            for (int r = 0; r < items.Count; r++)
                for (int c = 0; c < columns.Length; c++)
                    result[r, c] = columns[c](items[r]);
            return result;
        }
    }
}
