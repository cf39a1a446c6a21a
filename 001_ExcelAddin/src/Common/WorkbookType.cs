namespace ExcelAddin.Common
{
    /// <summary>
    /// Describes the kind of data source of a workbook
    /// </summary>
    public enum WorkbookType
    {
        /// <summary>
        /// Neither Audit or Report
        /// </summary>
        None = 0,

        /// <summary>
        /// Created by a GRID extensions
        /// </summary>
        MelrivexWorkpaper = 1,

        /// <summary>
        /// Created by the statutory reporting extension
        /// </summary>
        MelrivexReport = 2,

        /// <summary>
        /// Created by the export extension
        /// </summary>
        MelrivexExport = 3,

        /// <summary>
        /// Created by the asset import extension
        /// </summary>
        MelrivexAssetImport = 4
    }
}
