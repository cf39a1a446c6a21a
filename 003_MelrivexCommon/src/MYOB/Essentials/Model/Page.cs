namespace MYOB.Essentials.Model
{
    /// <summary>
    /// Paging details returned beside the items of an Essentials list response.
    /// </summary>
    public class Page
    {
        public int size { get; set; }
        public int number { get; set; }
        public int totalElements { get; set; }
        public int totalPages { get; set; }
    }
}
