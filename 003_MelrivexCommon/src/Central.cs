/*
 * Holds application-wide hooks and defaults: a replaceable status callback, a lazily defaulted
 * primary colour, error logging through Serilog, and probes that ask the repositories whether
 * entities, datasets or sources exist yet. The probes swallow exceptions and return a fixed
 * fallback instead.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Melrivex.Common
{
    public static class Central
    {
        /// <summary>
        /// Starts as a no-op so callers can report status before a real handler is assigned.
        /// </summary>
        public static UpdateStatusDelegate UpdateStatus = ExcelDefault;

        private static Color? _primaryColor;

        /// <summary>
        /// The default colour is created on the first read, and only when none was set.
        /// </summary>
        public static Color PrimaryColor { get => _primaryColor ?? (Color)(_primaryColor = Color.FromArgb(85, 171, 222)); set => _primaryColor = value; }

        public static int QueryVariablePageSize = 999;


        private static void ExcelDefault(string status = "Ready")
        {
        }

        public static void ReportError(Exception e, IList<string> tags = null)
        {
            try
            {
                if (e is HandledException)
                    return;
                // Tags are appended in brackets; for example, tags a and b turn "Timeout" into
                // "Timeout [a, b]".
                var propertiesString = tags == null ? string.Empty : $" [{string.Join(", ", tags)}]";
                var eventDescription = $"{e.Message}{propertiesString}";
                Log.Error(e, eventDescription);
            }
            catch
            {
            }
        }

        public static bool IsMultiEntityMode()
        {
            try
            {
                if (!Database.IsActive)
                    return false;

                var entities = new EntityRepository().ReadAll();
                // True only when there are two or more entities. An inactive database gives false,
                // and any failure gives true.
                return !entities.IsEmpty() && entities.Count() > 1;
            }
            catch
            {
                return true;
            }
        }
        public static bool IsFirstEntity()
        {
            try
            {
                return new EntityRepository().ReadAll().IsEmpty();
            }
            catch
            {
                // On failure IsFirstEntity answers true, while IsFirstDataset and IsFirstSource
                // answer false.
                return true;
            }
        }
        public static bool IsFirstDataset()
        {
            try
            {
                return new DataSetsRepository().ReadAll().IsEmpty();
            }
            catch
            {
                return false;
            }
        }
        public static bool IsFirstSource()
        {
            try
            {
                return new SourceRepository().ReadAll().IsEmpty();
            }
            catch
            {
                return false;
            }
        }
    }
}
