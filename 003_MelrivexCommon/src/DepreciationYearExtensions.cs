/*
 * Date-range tests and lookups over DepreciationYear values. A year covers its start and end days
 * inclusively, and each lookup returns the first match or null.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public static class DepreciationYearExtensions
    {
        public static bool DateFallsInYear(this DepreciationYear year, DateTime date)
        {
            return date >= year.StartDate_DateTime && date <= year.EndDate_DateTime;
        }

        /// <summary>
        /// A null date is treated as outside every year.
        /// </summary>
        public static bool DateFallsInYear(this DepreciationYear year, DateTime? date)
        {
            if (!date.HasValue)
                return false;

            return date.Value >= year.StartDate_DateTime && date <= year.EndDate_DateTime;
        }

        /// <summary>
        /// With inclProvidedYear, the test is "on or after the start". Without it, the date must be
        /// strictly after the end, so a date inside the year returns false.
        /// </summary>
        public static bool DateIsAfterYear(this DepreciationYear year, DateTime date, bool inclProvidedYear)
        {
            if (inclProvidedYear)
                return date >= year.StartDate_DateTime;

            return date > year.EndDate_DateTime;
        }

        public static bool DateIsBeforeYear(this DepreciationYear year, DateTime date, bool inclProvidedYear)
        {
            // DateTime.MinValue is treated as an unset date and is never reported as being before
            // a year.
            if (date == DateTime.MinValue)
                return false;

            if (inclProvidedYear)
                return date <= year.EndDate_DateTime;

            return date < year.StartDate_DateTime;
        }

        /// <summary>
        /// Matches on NullableId, so passing null finds the first year whose Id is 0.
        /// </summary>
        public static DepreciationYear GetYear(this IEnumerable<DepreciationYear> years, int? year)
        {
            return years.FirstOrDefault(y => y.NullableId == year);
        }

        public static DepreciationYear GetYear(this IEnumerable<DepreciationYear> years, int id)
        {
            return years.FirstOrDefault(y => y.Id == id);
        }

        public static DepreciationYear GetYear(this IEnumerable<DepreciationYear> years, DateTime date)
        {
            return years.FirstOrDefault(y => y.DateFallsInYear(date));
        }
    }
}
