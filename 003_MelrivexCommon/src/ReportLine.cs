/*
 * Models one row of a financial report. A row wraps a chart-of-accounts header (COA), an account
 * Line or a TotalLine, or stands alone as a blank or note header. Which of these is attached
 * decides the row's type, name, level, style and balances. Header and SubAccounts link rows into a
 * tree: Totals and IsNotEmpty recurse down it, while NoteMember and IsRolledUp climb up it.
 * Balances and Totals size their arrays from ReportData.ColumnsCount, so ReportData must be set
 * before they are read; both constructors reject a null one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public class ReportLine : Sorting
    {
        /// <summary>
        /// Only NoteHeader, Blank or Error is ever stored here, and it is read back only when no
        /// TotalLine, Line or COA is attached.
        /// </summary>
        private LineType _Type;
        /// <summary>
        /// Attributes kept only for blank rows; every other type derives its attributes from the
        /// total line or the system header.
        /// </summary>
        private AccountAttributes _AccountAttributes;
        private String _AccountName;
        private COA _SystemHeader;
        /// <summary>
        /// Per-column balances, created lazily as zeros; total rows ignore this field and take
        /// their balances from the TotalLine.
        /// </summary>
        private decimal[] _Balances;
        private TotalLine _TotalLine;

        public IReportSource ReportData { get; set; }

        public override LineType Type
        {
            // Counts how many of TotalLine, Line and COA are set. Exactly one decides the type,
            // and more than one yields Error, so a row with both Line and COA reports Error. With
            // none set, the stored _Type is returned.
            get
            {
                LineType result = LineType.Error;
                int count = 0;

                if (IsTotal)
                {
                    count++;
                    result = LineType.Total;
                }

                if (IsLine)
                {
                    count++;
                    result = LineType.Line;
                }

                if (IsCOA)
                {
                    count++;
                    result = LineType.COA;
                }

                if (count == 1)
                {
                    return result;
                }
                else if (count > 1)
                {
                    return LineType.Error;
                }

                return _Type;
            }
            set
            {
                // Any value other than NoteHeader or Blank is recorded as Error, and the stored
                // value is only visible while nothing is attached.
                if (value != LineType.NoteHeader && value != LineType.Blank)
                {
                    _Type = LineType.Error;
                }
                else
                {
                    _Type = value;
                }
            }
        }

        private bool IsTotal => TotalLine != null;

        private bool IsLine => Line != null;

        private bool IsCOA => COA != null;

        public TradingAccount TradingAccount { get; set; }

        public AccountAttributes AccountAttributes
        {
            // Total rows take the total line's attributes and blank rows take the stored ones.
            // Every other row builds attributes from its system header's ClassificationId and
            // overrides natural with that header's Natural, so a later change to that COA's
            // Natural shows up here.
            get
            {
                if (IsTotal)
                {
                    return TotalLine.AccountAttributes;
                }
                else if (this.Type == LineType.Blank)
                {
                    return _AccountAttributes;
                }

                AccountAttributes attributesFromClass = ImportUtils.AttributesFromClass(SystemHeader.ClassificationId);
                attributesFromClass.natural = SystemHeader.Natural;

                return attributesFromClass;
            }
            set
            {
                // Writes are kept only for blank rows and dropped for every other type.
                if (this.Type == LineType.Blank)
                {
                    _AccountAttributes = value;
                }
            }
        }

        public String AccountNo
        {
            get
            {
                if (IsLine)
                {
                    return Line.DisplayAccountNo;
                }

                return String.Empty;
            }
        }
        public String AccountName
        {
            get
            {
                // Blank and note header rows return the name given through the setter; Error and
                // any other type return an empty string.
                switch (Type)
                {
                    case LineType.Line:
                        return Line.AccountName;
                    case LineType.COA:
                        return COA.AccountName;
                    case LineType.Total:
                        return TotalLine.Name;
                    case LineType.Blank:
                    case LineType.NoteHeader:
                        return this._AccountName;
                    default:
                        return String.Empty;
                }
            }
            set
            {
                _AccountName = value;
            }
        }

        /// <summary>
        /// Only COA rows can vary the name by entity type; all other rows fall back to AccountName.
        /// </summary>
        public String GetAccountName(EntityType entityType)
        {
            if (this.Type == LineType.COA)
            {
                return COA.GetAccountName(entityType);
            }
            else
            {
                return AccountName;
            }
        }

        public int Level
        {
            // Total rows take their linked header's level and account lines are always 0. Level-1
            // COA rows are 1, and any other row sits one below its Header, so a COA under a
            // level-1 header gets 2. A row with no header gets 0.
            get
            {
                if (IsTotal)
                {
                    return TotalLine.LinkedHeader.Level;
                }
                else if (IsLine)
                {
                    return 0;
                }
                else if (IsCOA && COA.Level == 1)
                {
                    return 1;
                }
                else if (Header != null)
                {
                    return Header.Level + 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        public String DisplayAccountName
        {
            // Chosen by which object is attached rather than by Type. An account line appends its
            // display number in brackets when it has one, so a line named Rent with number 6100
            // shows as "Rent (6100)".
            get
            {
                if (IsTotal)
                {
                    return TotalLine.Name;
                }
                else if (IsLine)
                {
                    if (String.IsNullOrEmpty(Line.DisplayAccountNo))
                    {
                        return Line.AccountName;
                    }
                    else
                    {
                        return Line.AccountName + " (" + Line.DisplayAccountNo + ")";
                    }
                }
                else if (IsCOA)
                {
                    return COA.AccountName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public String GetDisplayAccountName(EntityType entityType)
        {
            if (this.Type == LineType.COA)
            {
                return COA.GetAccountName(entityType);
            }
            else
            {
                return DisplayAccountName;
            }
        }

        /// <summary>
        /// Parent row in the tree, which ReportLineRepository.ReadAll sets by matching MemberOf to
        /// a COAId.
        /// </summary>
        public ReportLine Header { get; set; }

        public COA SystemHeader
        {
            // Never returns null: reading an unset system header creates an empty COA, keeps it,
            // and AccountAttributes then reads it.
            get
            {
                if (_SystemHeader == null)
                {
                    _SystemHeader = new COA();
                }
                return _SystemHeader;
            }
            set
            {
                _SystemHeader = value;
            }
        }

        public decimal[] Balances
        {
            // Total rows return Totals, which in turn returns the TotalLine's balances. Other rows
            // allocate a zeroed array on first read and keep returning that same array, so callers
            // can write into it in place.
            get
            {
                if (IsTotal)
                {
                    return Totals;
                }
                if (_Balances == null)
                {
                    _Balances = new decimal[ReportData.ColumnsCount];
                }
                return _Balances;
            }
            set
            {
                _Balances = value;
            }
        }

        public decimal[] FaceBalances
        {
            // A rolled-up header shows the sum of its subaccounts in place of its own balances.
            get
            {
                if (IsRolledUpHeader)
                {
                    return Totals;
                }
                return Balances;
            }
        }

        public decimal[] Totals
        {
            // Non-total rows build a new array on each read. For each column it adds every
            // subaccount's own Balances and its Totals, which recurses through the whole subtree.
            // A header whose two lines hold [10, 20] and [5, 0] totals [15, 20]; the header's own
            // Balances are not included, and with no subaccounts the result is all zeros.
            get
            {
                if (IsTotal)
                {
                    return TotalLine.Balances;
                }

                decimal[] totals = new decimal[ReportData.ColumnsCount];
                if (!SubAccounts.IsEmpty())
                {

                    for (int i = 0; i < ReportData.ColumnsCount; i++)
                    {
                        // Sum runs at once within each loop pass, so the lambda reads the current
                        // i.
                        totals[i] = SubAccounts.Sum(sa => sa.Totals[i] + sa.Balances[i]);
                    }
                }
                return totals;
            }
        }

        public bool IsVisible
        {
            get
            {
                // Total rows follow the TotalLine's flag; every other row is visible exactly when
                // it is not empty.
                if (IsTotal)
                {
                    return TotalLine.IsVisible;
                }

                return IsNotEmpty;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return !IsNotEmpty;
            }
        }

        private bool IsNotEmpty
        {
            // A rolled-up header outside a note is empty when every face total is zero, even if
            // its own balances are not. Otherwise any nonzero balance makes the row non-empty. An
            // all-zero row is non-empty only if some subaccount, checked recursively, is
            // non-empty, and a null SubAccounts list makes it empty.
            get
            {
                if (IsRolledUpHeader && Note == 0)
                {
                    if (FaceBalances != null)
                    {
                        if (!FaceBalances.Any(b => b != 0))
                        {
                            return false;
                        }
                    }
                }
                if (!Balances.Any(d => d != 0))
                {
                    if (SubAccounts != null)
                    {
                        return SubAccounts.Any(d => d.IsNotEmpty);
                    }
                    return false;
                }
                return true;
            }
        }

        public TotalLine TotalLine
        {
            get
            {
                return _TotalLine;
            }
            set
            {
                _TotalLine = value;
                if (value != null)
                {
                    AccountAttributes = value.AccountAttributes;
                }
            }
        }
        /// <summary>
        /// Child rows; stays null until set, and ReadAll fills it for COA rows.
        /// </summary>
        public List<ReportLine> SubAccounts { get; set; }

        public String ExcelReference
        {
            // BottomDiv totals use the total's name, and other totals use "Total" plus the linked
            // header's Id, so a header with Id 12 gives "Total12". Every other row uses its own Id
            // as text.
            get
            {
                if (Type == LineType.Total && TotalLine != null)
                {
                    if (TotalLine.TotalType == TotalType.BottomDiv)
                    {
                        return TotalLine.Name;
                    }

                    return "Total" + TotalLine.LinkedHeader.Id;
                }
                else
                {
                    return Id.ToString();
                }
            }
        }

        public int FormatLevel
        {
            // Unlike Level, account lines are not pinned to 0 here: like other rows, they take one
            // more than their header's format level. Any row directly under a note header gets 2.
            get
            {
                if (IsTotal)
                {
                    return TotalLine.LinkedHeader.FormatLevel;
                }
                else if (IsCOA && COA.Level == 1)
                {
                    return 1;
                }
                else if (Header != null)
                {
                    if (Header.Note != 0)
                    {
                        return 2; // Always format subaccount of a note as a subaccount of a header
                    }
                    return Header.FormatLevel + 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        public String Format
        {
            // Builds the style name from type and format level, such as "Header_1" for a level-1
            // COA and "Line_2" for an account under it. Rolled-up COA headers are styled as lines.
            // Total rows use NoteTotal first, then a non-empty FormatOverride, then "Total_" with
            // the linked header's format level.
            get
            {
                switch (Type)
                {
                    case LineType.Line:
                        return "Line_" + FormatLevel;
                    case LineType.COA:
                        {
                            if (IsRolledUpHeader)
                            {
                                return "Line_" + FormatLevel;
                            }
                            else
                            {
                               return "Header_" + FormatLevel;
                            }
                        }
                    case LineType.Total:
                        if (IsNoteTotal)
                        {
                            return "NoteTotal";
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(TotalLine.FormatOverride))
                            {
                                return TotalLine.FormatOverride;
                            }

                            return "Total_" + TotalLine.LinkedHeader.FormatLevel;
                        }
                    case LineType.NoteHeader:
                        return "NoteHeader";
                    case LineType.Blank:
                        return "Blank";
                    default:
                        return String.Empty;
                }
            }
        }
        /// <summary>
        /// A nonzero value marks the row as a note header; NoteMember, FormatLevel, IsNotEmpty and
        /// IsNoteTotal all treat zero as no note.
        /// </summary>
        public int Note
        {
            get;
            set;
        }

        public bool IsNoteTotal
        {
            get
            {
                return TotalLine != null && TotalLine.LinkedHeader != null && TotalLine.LinkedHeader.Note != 0;
            }
        }

        public int NoteMember
        {
            // Climbs through Header, or through a total's linked header, and returns the first
            // nonzero Note it finds. The climb yields 0 at a rolled-up header without a note or at
            // the top of the tree.
            get
            {
                ReportLine header = Header;

                if (IsTotal)
                {
                    header = TotalLine.LinkedHeader;
                }

                if (header != null)
                {
                    if (header.Note != 0)
                    {
                        return header.Note;
                    }
                    else
                    {
                        if (!header.IsRolledUpHeader)
                        {
                            return header.NoteMember;
                        }
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// On a COA row this styles it as a line and makes FaceBalances show its subaccounts'
        /// totals.
        /// </summary>
        public bool IsRolledUpHeader { get; set; }

        public bool IsRolledUp
        {
            // True when any ancestor reached through Header, or a total's linked header, is a
            // rolled-up header; the row's own flag is not checked.
            get
            {
                ReportLine header = Header;

                if (IsTotal)
                {
                    header = TotalLine.LinkedHeader;
                }

                if (header != null)
                {
                    if (header.IsRolledUpHeader)
                    {
                        return true;
                    }
                    else
                    {
                        return header.IsRolledUp;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Copies only the identity fields from the sorting row; ReadAll attaches Line, COA, Header
        /// and SubAccounts afterwards.
        /// </summary>
        public ReportLine(IReportSource reportData, Sorting sorting)
        {
            if (reportData == null)
            {
                throw new ArgumentException("cannot create a total line with null ReportData object");
            }
            ReportData = reportData;

            Id = sorting.Id;
            LineId = sorting.LineId;
            COAId = sorting.COAId;
            IsExpanded = sorting.IsExpanded;
        }
        /// <summary>
        /// Total rows have no sorting identity, so the ids are zeroed and the TotalLine supplies
        /// type, name and balances.
        /// </summary>
        public ReportLine(IReportSource reportData, TotalLine totalLine)
        {
            if (reportData == null)
            {
                throw new ArgumentException("cannot create a total line with null ReportData object");
            }
            ReportData = reportData;

            Id = 0;
 
            LineId = 0;
            COAId = 0;
            IsExpanded = false;
            TotalLine = totalLine;
        }

        public override String ToString()
        {
            // Falls back to AccountName for blank and note header rows, whose display name is
            // empty.
            String name = DisplayAccountName;
            if (string.IsNullOrEmpty(name))
            {
                name = AccountName;
            }
            return Type.GetDescription() + ": " + name;
        }

        public ReportLine ShallowCopy()
        {
            // MemberwiseClone copies fields by reference, so the attached COA, Line and TotalLine
            // are each replaced by their own ShallowCopy. Balances, SubAccounts, Header and
            // ReportData remain shared with the original.
            var copy = (ReportLine)this.MemberwiseClone();
            if (copy.COA != null)
            {
                copy.COA = copy.COA.ShallowCopy();
            }

            if (copy.Line != null)
            {
                copy.Line = copy.Line.ShallowCopy();
            }

            if (copy.TotalLine != null)
            {
                copy.TotalLine = copy.TotalLine.ShallowCopy();
            }

            return copy;
        }
    }
}
