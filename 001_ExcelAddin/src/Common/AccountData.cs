/*
 * Holds one Index-sheet row of per-line data (sort id, level, formatting, collapse state, notes,
 * flag). Workpapers reads these rows to carry notes, flags and collapse state across a refresh.
 */
namespace ExcelAddin.Common
{
    using Dapper;

    internal class AccountData
    {
        private string _Formatting;
        public string SortId { get; set; }

        public string Level { get; set; }

        public string Formatting
        {
            get
            {
                // A null value reads back as an empty string, so the Contains calls in CanHaveData
                // never run on null.
                if (this._Formatting == null)
                {
                    this._Formatting = string.Empty;
                }

                return this._Formatting;
            }

            set
            {
                this._Formatting = value;
            }
        }

        public bool? Expanded { get; set; }

        public string Notes { get; set; }

        public string Flag { get; set; }

        [Editable(false)]
        public bool CanHaveData
        {
            get
            {
                // True only with a non-empty SortId and a Formatting containing "Line" or "Total".
                // For example, SortId "12" with "TotalBold" qualifies.
                return !string.IsNullOrEmpty(this.SortId) && (this.Formatting.Contains("Line") || this.Formatting.Contains("Total"));
            }
        }
    }
}
