using System;
using System.Globalization;

namespace Melrivex.Common
{
    /// <summary>
    /// Dates are stored as yyyy-MM-dd text (sortable as text) and shown as dd/MM/yyyy.
    /// </summary>
    public static class DateConv
    {
        private const string SQLFormat = "yyyy-MM-dd";
        private const string DisplayFormat = "dd/MM/yyyy";
        private static readonly string[] SQLFormats = { SQLFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" };

        /// <summary>DateTime.MinValue for blank text or text not in the stored format.</summary>
        public static DateTime SQLToDate(string sqlDate)
        {
            if (string.IsNullOrWhiteSpace(sqlDate)) return DateTime.MinValue;
            return DateTime.TryParseExact(sqlDate.Trim(), SQLFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                ? date : DateTime.MinValue;
        }

        public static string DateToSQL(DateTime date)
        {
            return date.ToString(SQLFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>Null when the text is not a stored date.</summary>
        public static string SQLToDisplay(string sqlDate)
        {
            var date = SQLToDate(sqlDate);
            return date == DateTime.MinValue ? null : DateToDisplay(date);
        }

        public static string DateToDisplay(DateTime? date)
        {
            return date?.ToString(DisplayFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Australian financial years (1 July to 30 June): the one containing the given date and the
    /// one before it. priorFY is the year in which the prior financial year ends.
    /// </summary>
    public class FYDates
    {
        public DateTime currentFYStart { get; }
        public DateTime currentFYEnd { get; }
        public DateTime priorFYStart { get; }
        public DateTime priorFYEnd { get; }
        public int priorFY { get; }

        public FYDates(DateTime date)
        {
            var startYear = date.Month >= 7 ? date.Year : date.Year - 1;
            currentFYStart = new DateTime(startYear, 7, 1);
            currentFYEnd = new DateTime(startYear + 1, 6, 30);
            priorFYStart = currentFYStart.AddYears(-1);
            priorFYEnd = currentFYEnd.AddYears(-1);
            priorFY = priorFYEnd.Year;
        }
    }
}
