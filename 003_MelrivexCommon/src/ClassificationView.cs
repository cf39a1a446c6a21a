/*
 * Pairs each classification with the line sortings that carry its ClassificationId but are not
 * placed under a COA row, for binding to an observable list. ReadAll builds one view per stored
 * classification from a shared sorting collection, and RefreshChildren points each existing view
 * at a new collection with the same filter.
 */
using Dapper;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Melrivex.Common
{
    public class ClassificationView : Classification
    {
        #region Extensions
        [Editable(false)]
        public IEnumerable<Sorting> ownedUnallocatedLines { get; set; }
        #endregion

        /// <summary>
        /// Copies the classification's fields into this new object. The query built here is
        /// deferred, so it reflects the collection's contents whenever it is enumerated, not at
        /// construction.
        /// </summary>
        public ClassificationView(Classification classificationObject, ObservableCollection<Sorting> sortingCollection)
        {
            Id = classificationObject.Id;
            SortOrder = classificationObject.SortOrder;
            Name = classificationObject.Name;

            var sortWithContent = from sortObject in sortingCollection
                                  where sortObject.Line != null
                                  select sortObject;

            var onlyLines = from sortObject in sortWithContent
                            where sortObject.Type == LineType.Line
                            select sortObject;

            // Keeps Line-type sortings whose line has COAId 0 or 99999 and matches this view's Id.
            // The earlier null filter keeps Line from being dereferenced when it is null.
            ownedUnallocatedLines = from sortObject 
                                    in onlyLines
                                    where sortObject.Line.COAId == 0 ||sortObject.Line.COAId == 99999
                                    where sortObject.Line.ClassificationId == Id
                                    select sortObject;
        }

    }

    public sealed class ClassificationViewRepository : RepositoryStr<Classification>
    {
        #region Constructor
        public ClassificationViewRepository() : base("Classification")
        { }
        #endregion

        /// <summary>
        /// Reads the classifications with keepCon false and wraps each one, so every view filters
        /// the same sortingCollection.
        /// </summary>
        public ObservableCollection<ClassificationView> ReadAll(ObservableCollection<Sorting> sortingCollection)
        {

            IEnumerable<Classification> data = new ClassificationRepository().ReadAll(false);
            List<ClassificationView> dataView = new List<ClassificationView>();


            foreach(Classification classificationObject in data)
            {
                dataView.Add(new ClassificationView(classificationObject, sortingCollection));
            }

            return new ObservableCollection<ClassificationView>(dataView);
        }

        /// <summary>
        /// Rebuilds each view's deferred filter over the given collection without recreating the
        /// views, so existing bindings to the views stay attached.
        /// </summary>
        public void RefreshChildren(IEnumerable<ClassificationView> viewCollection, IEnumerable<Sorting> sortingCollection)
        {
            var sortWithContent = from sortObject in sortingCollection
                                  where sortObject.Line != null
                                  select sortObject;

            var onlyLines = from sortObject in sortWithContent
                            where sortObject.Type == LineType.Line
                            select sortObject;

            foreach ( ClassificationView item in viewCollection)
            {
                item.ownedUnallocatedLines = from sortObject in onlyLines
                                             where sortObject.Line.COAId == 0 || sortObject.Line.COAId == 99999
                                             where sortObject.Line.ClassificationId == item.Id
                                             select sortObject;
            }
        }

    }
}
