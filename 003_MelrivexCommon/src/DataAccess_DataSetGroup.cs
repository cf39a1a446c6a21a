using Dapper;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    #region Model - DataSetGroup
    /// <summary>
    /// Dapper Model for the DataSetGroups table.
    /// </summary>
    [Table("DataSetGroups")]
    public class DataSetGroup : TableBase, ITableBase
    {
        /// <summary>
        /// One link from a parent data set to a child data set.
        /// </summary>
        public int Id { get; set; }

        public int DataSetId { get; set; }

        public int ChildDataSetId { get; set; }

        [Editable(false)]
        public DataSet ChildDataSet { get; set; }
    }
    #endregion

    #region DataAccess Layer - DataSetGroup
    /// <summary>
    /// The data access layer for the DataSetGroups table.
    /// Used by Dapper's Query.
    /// </summary>
    /// Inherits from the Repository class
    //  -based on the IRepository interface (Which has repetitive table calls
    //  -through the Repository class to do the basic crud operations.
    public sealed class DataSetGroupRepository : Repository<DataSetGroup>
    {
        public DataSetGroupRepository()
            : base("DataSetGroups")
        {

        }

        /// <summary>
        /// Get a list of all the DataSetGroups that are associated with the DataSet
        /// </summary>
        /// <param name="dataSetId">Int: Matches the dataset id to the dataset group record data set id.</param>
        /// <returns>IEnumerable{DataSetGroup}: A list of DataSetGroup records</returns>
        public IEnumerable<DataSetGroup> ReadAllForDataSet(int dataSetId)
        {
            // LEFT JOIN keeps a group row even when the child data set is missing. Its
            // ChildDataSet is then null.
            string sql = @"  SELECT * 
                        FROM DataSetGroups g 
                        LEFT JOIN DataSets d ON d.Id = g.ChildDataSetId 
    
                        WHERE g.DataSetId = @DataSetId";
            using (var cn = Database.GetOpenConnection())
            {
                var result = cn.Query<DataSetGroup, DataSet, DataSetGroup>(sql,
                    (group, dataset) =>
                    {
                        group.ChildDataSet = dataset;

                        return group;
                    },
                    new { DataSetId = dataSetId });

                // Loads related objects for all the child data sets in one call, before the
                // connection is disposed.
                new DataSetsRepository().AttachRelatedObjects(result.Select(g => g.ChildDataSet), false);

                return result;
            }
        }

        /// <summary>
        /// Deletes this data set's groups whose Id is not in newList, then saves the entries not
        /// yet stored under the parent. An empty or null list deletes every group of the data set.
        /// </summary>
        public void BulkUpdateChildDataSetsList(IEnumerable<DataSetGroup> newList, int dataSetId, bool keepCon = false)
        {
            // A one-element array holding 0 keeps the IN list from being empty. No stored Id is 0,
            // so every group row is deleted.
            var ids = new int[1];
            if (newList != null && newList.Count() >= 1)
                ids = newList.Select(d => d.Id).ToArray();

            using (var cn = Database.GetOpenConnection())
            {
                cn.Query("DELETE FROM " + TableName + " WHERE Id NOT IN @Ids AND DataSetId = @DataSetId", new { Ids = ids, DataSetId = dataSetId });
            }

            if (newList == null || newList.Count() < 1)
                return;

            var oldList = Find(new { DataSetId = dataSetId });

            if (newList != null && newList.Count() >= 1)
            {
                // Only new links are saved. Groups already stored are not updated.
                foreach (DataSetGroup c in newList.Where(c => !oldList.Select(n => n.Id).Contains(c.Id)))
                {
                    c.DataSetId = dataSetId;
                    Save(c, true);
                }
            }
        }
    }
    #endregion
}
