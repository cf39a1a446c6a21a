using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using Melrivex.Common;

namespace ExcelAddin.Common
{
    /// <summary>
    /// A single formatting rule for a cell type.
    /// </summary>
    public class CellFormatRule
    {
        /// <summary>
        /// Joins Type, an optional level and NameOrValue. For example, Type "Total", Level 2 and
        /// NameOrValue "Value" give "Total_2_Value". Level 0 drops the level part, so "NoteTotal"
        /// with "Name" gives "NoteTotal_Name". Default styling looks up a CellFormat method with
        /// exactly this name.
        /// </summary>
        public string Id
        {
            get
            {
                string levelSfx = Level != 0 ? "_" + Level : string.Empty;
                return Type + levelSfx + "_" + NameOrValue;
            }
        }

        /// <summary>
        /// Helps with indenting rules.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Name of the range type. e.g. Value, NoteTotal
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Either Name or Value for a range.
        /// </summary>
        public string NameOrValue { get; set; }

        /// <summary>
        /// Helps with number formatting. Suggest to return true if NameOrValue == "Value".
        /// </summary>
        public bool IsValue => NameOrValue == "Value";

        /// <summary>
        /// Name of font.
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Size of font.
        /// </summary>
        public string FontSize { get; set; }

        /// <summary>
        /// Is the font bolded?
        /// </summary>
        public bool? FontBold { get; set; }

        public bool UseBrandColour { get; set; }

        /// <summary>
        /// Level of indenting. And by level, I mean 6.8 hence decimal here.
        /// </summary>
        public decimal Indent { get; set; }

        /// <summary>
        /// Text format that overrides the default number format.
        /// This needs to include non-digit characters, such as # etc.
        /// </summary>
        public string CustomTextFormat { get; set; }

        /// <summary>
        /// Should we wrap around contents?
        /// </summary>
        public bool? WrapText { get; set; }

        /// <summary>
        /// Should the cell width be autofit?
        /// </summary>
        public bool? AutoFit { get; set; }

        /// <summary>
        /// Are borders applied?
        /// </summary>
        public bool ApplyBorders { get; set; }

        public override string ToString()
        {
            return Id;
        }
    }

    /// <summary>
    /// Holds the formats keyed by Id, all built with the same rounding. Lookups for unknown ids add
    /// a built-in default to the list.
    /// </summary>
    public class CellFormatLibrary
    {
        public int Rounding { get; }

        public List<CellFormat> Library { get; private set; }

        public CellFormatLibrary(int rounding = 0)
        {
            Rounding = rounding;
            Library = new List<CellFormat>();
        }

        /// <summary>
        /// Reads rules from the "Rep_CellFormatRules" table in the workbook. A rule that throws
        /// while converting is reported and dropped, and the rest still load. When the read returns
        /// null, the current list stays as it is. Otherwise the list is replaced, which discards
        /// any defaults cached earlier.
        /// </summary>
        public CellFormatLibrary LoadFromWorkbookRules(Excel.Workbook workbook)
        {
            var rules = Utils.ReadAll<CellFormatRule>(workbook, "Rep_CellFormatRules", "Type", null);
            if (rules != null)
            {
                Library = rules.Select(r =>
                {
                    try
                    {
                        return new CellFormat(r, Rounding);
                    }
                    catch (Exception ex)
                    {
                        Central.ReportError(ex);
                    }

                    return null;
                }).Where(r => r != null).ToList();
            }

            return this;
        }

        /// <summary>
        /// The first entry with a matching Id wins, so duplicate rule ids after the first are never
        /// returned.
        /// </summary>
        public CellFormat GetCellFormat(string id)
        {
            var obj = Library.FirstOrDefault(r => r.Id == id);
            if (obj != null)
            {
                return obj;
            }

            // A miss builds the built-in default for this id and caches it, so later calls return
            // the same instance.
            obj = new CellFormat(id, Rounding);
            Library.Add(obj);
            return obj;
        }
    }

    /// <summary>
    /// Represents a single cell's formatting.
    /// </summary>
    public class CellFormat
    {
        /// <summary>
        /// The name of the format rule. Each time it's applied it would be done at cell level. 
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Font name used in the cell.
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Font size used in the cell.
        /// </summary>
        public string FontSize { get; set; }

        /// <summary>
        /// Determine if the font is bolded.
        /// </summary>
        public bool? FontBold { get; set; }

        /// <summary>
        /// Used foreground colour of the font.
        /// </summary>
        public Color FontColor { get; set; }

        /// <summary>
        /// Cell indenting specifier. 
        /// </summary>
        public decimal Indent { get; set; }

        /// <summary>
        /// Number format of the cell.
        /// </summary>
        public string TextFormat { get; set; }

        /// <summary>
        /// Should the text be wrapped?
        /// </summary>
        public bool? WrapText { get; set; }

        /// <summary>
        /// Should the text be shrinked to make the column width autofit? 
        /// </summary>
        public bool? AutoFit { get; set; }

        /// <summary>
        /// Apply bordering (full line) to the cell.
        /// </summary>
        public bool ApplyBorders { get; set; }

        public string NumberFormat { get; set; }

        /// <summary>
        /// Built from a workbook rule. NumberFormat stays null on this path.
        /// </summary>
        public CellFormat(CellFormatRule rule, int rounding)
        {
            Id = rule.Id;
            FontName = rule.FontName;
            FontSize = rule.FontSize;
            FontBold = rule.FontBold;
            // Only two colours are possible from a rule: the brand colour or black.
            FontColor = rule.UseBrandColour ? Utils.mainColor : Color.Black;
            // Value cells are never indented, whatever the rule says.
            Indent = rule.IsValue ? 0M : rule.Indent;
            // A custom format wins. Without one, only Value rules get the rounding format, and
            // Name rules keep Excel's own format.
            TextFormat = string.IsNullOrWhiteSpace(rule.CustomTextFormat)
                ? (rule.IsValue ? GetRoundingNumberFormat(rounding) : null)
                : rule.CustomTextFormat;
            WrapText = rule.WrapText;
            AutoFit = rule.AutoFit;
            ApplyBorders = rule.ApplyBorders;
        }

        /// <summary>
        /// Starts from a base style (size 11, black, no indent, no text format) and then runs the
        /// public method whose name equals the id. An id with no matching method keeps the base
        /// style, because the exception is swallowed. Renaming a method below therefore silently
        /// changes which ids get styled.
        /// </summary>
        public CellFormat(string type, int rounding)
        {
            Id = type;
            FontName = null;
            FontSize = "11";
            FontColor = Color.Black;
            Indent = 0m;
            TextFormat = null;
            WrapText = null;
            // Kept aside. It only reaches TextFormat when a *_Value method copies it.
            NumberFormat = GetRoundingNumberFormat(rounding);

            try
            {
                // The name match is exact and case-sensitive.
                MethodInfo m = GetType().GetMethod(type);
                if (m != null)
                    m.Invoke(this, null);
                if (m == null)
                    throw new Exception("Unable to find " + type + " format rule.");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Rounding -3 shows thousands, because the trailing comma divides by 1000: 1234567 shows
        /// as "1,235". Rounding 0 shows whole numbers. Any other value shows two decimals. In every
        /// case negatives appear red in parentheses and zero appears as a dash.
        /// </summary>
        private string GetRoundingNumberFormat(int rounding)
        {
            switch (rounding)
            {
                case -3:
                    return "#,##0,;[red] (#,##0,); \"-\"";
                case 0:
                    return "#,##0;[red] (#,##0); \"-\"";
                default:
                    return "#,##0.00;[red] (#,##0.00); \"-\"";
            }
        }

        /// <summary>
        /// The methods below are found by name through reflection. Each name must stay in the
        /// Type_Level_NameOrValue form that CellFormatRule.Id produces, and must stay public and
        /// parameterless.
        /// </summary>
        public void Header_1_Name()
        {
            FontSize = "14";
            FontBold = true;
            FontColor = Utils.mainColor;
        }

        public void Total_1_Name()
        {
            FontSize = "12";
            FontBold = true;
        }

        /// <summary>
        /// The *_Value methods copy the rounding format into TextFormat. Without that line, the
        /// cell gets no number format.
        /// </summary>
        public void Total_1_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public void Header_2_Name()
        {
            FontSize = "12";
            FontBold = true;
        }

        public void Total_2_Name()
        {
            FontSize = "12";
            FontBold = true;
        }

        public void Total_2_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public void Header_3_Name()
        {
            FontBold = true;
            Indent = 1;
        }

        public void Total_3_Name()
        {
            FontBold = true;
            Indent = 1;
        }

        public void Total_3_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public void Header_4_Name()
        {
            FontBold = true;
            Indent = 2;
        }

        public void Total_4_Name()
        {
            FontBold = true;
            Indent = 2;
        }

        public void Total_4_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public void Header_5_Name()
        {
            FontBold = true;
            Indent = 3;
        }

        public void Total_5_Name()
        {
            FontBold = true;
            Indent = 3;
        }

        public void Total_5_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public void Header_6_Name()
        {
            FontBold = true;
            Indent = 4;
        }

        public void Total_6_Name()
        {
            FontBold = true;
            Indent = 4;
        }

        public void Total_6_Value()
        {
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        /// <summary>
        /// An empty body still gives the id a method, so the base style applies unchanged.
        /// </summary>
        public void Line_2_Name()
        {
        }

        public void Line_2_Value()
        {
            TextFormat = NumberFormat;
        }

        public void Line_3_Name()
        {
            Indent = 1;
        }

        public void Line_3_Value()
        {
            TextFormat = NumberFormat;
        }

        public void Line_4_Name()
        {
            Indent = 2;
        }

        public void Line_4_Value()
        {
            TextFormat = NumberFormat;
        }

        public void Line_5_Name()
        {
            Indent = 3;
        }

        public void Line_5_Value()
        {
            TextFormat = NumberFormat;
        }

        public void Line_6_Name()
        {
            Indent = 4;
        }

        public void Line_6_Value()
        {
            TextFormat = NumberFormat;
        }

        public void NoteHeader_Name()
        {
            FontSize = "14";
            FontBold = true;
            FontColor = Utils.mainColor;
            AutoFit = true;
        }

        public void PolicyHeader_Name()
        {
            FontSize = "11";
            FontBold = true;
        }

        public void NoteText_Name()
        {
        }

        public void NoteTotal_Name()
        {
            FontSize = "12";
            FontBold = true;
            AutoFit = true;
        }

        public void NoteTotal_Value()
        {
            FontSize = "12";
            FontBold = true;
            TextFormat = NumberFormat;
            ApplyBorders = true;
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
