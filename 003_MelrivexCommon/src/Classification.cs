/*
 * Classification is a string-keyed row with a sort order and a name, read through a plain
 * repository on the Classification table. LongName joins the key and name, so Id "X" with Name
 * "Other" gives "X - Other".
 */
using Dapper;

namespace Melrivex.Common
{
    public class Classification : TableBase, ISortTableBaseStr, ITableBaseStr
    {
        #region OnlineDB Fields
        public string Id { get; set; }
        public int SortOrder { get; set; }
        public string Name { get; set; }
        #endregion

        #region Bound Extensions
        public string LongName
        {
            get { return Id + " - " + Name; }
        }
        [Editable(false)]
        public bool IsExpandedUpdate {get; set; } = false;
        #endregion

    }

    public sealed class ClassificationRepository : RepositoryStr<Classification>
    {
        public ClassificationRepository():base("Classification")
        { }
    }
}
