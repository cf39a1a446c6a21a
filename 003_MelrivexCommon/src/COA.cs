/*
 * COA rows form a hierarchy through HeaderId and carry a stored name plus per-entity-type
 * alternatives in COANames. AccountName resolves to the alternative that matches the attached
 * NameSelector's entity type, and any change on that selector is relayed as an AccountName change.
 * The repository only creates or updates rows flagged IsUserCreated, and a created row also gets a
 * Sorting entry placed under its parent's entry. Related names and layout records are attached in
 * bulk by matching ids in memory.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;

namespace Melrivex.Common
{
    public class COA : EditableTableBase<COA>, ITableBase
    {
        #region OnlineDB Fields
        public int Id { get; set; } // found in the COA sheet
        public string ClassificationId { get; set; }
        private string _AccountName;

        public string AccountName
        {
            get {
                // Falls back to the stored name when there are no alternatives, no selector, or no
                // entity type. For example, a selector with entity type id 3 and a COAName with
                // EntityTypeId 3 returns that COAName's AccountName.
                if (COANames.IsEmpty() || NameSelector == null || NameSelector.EntityType == null) return _AccountName;
                COAName name = COANames
                              .FirstOrDefault(cn => cn.EntityTypeId == NameSelector.EntityType.Id);
                if (name == null) return _AccountName;
                return name.AccountName;
            }
            // The setter only stores the default name, so while a matching selector is attached,
            // reading the property can return something other than what was set.
            set { _AccountName = value; OnPropertyChanged("AccountName"); }
        }// found in the ZAccount sheet
        public string Description { get; set; } // found in the COA sheet
        public int Natural { get; set; } // found in the COA sheet
        private int _HeaderId;

        public int HeaderId
        {
            get { return _HeaderId; }
            set { _HeaderId = value; OnPropertyChanged("HeaderId"); }
        }

        public int Level { get; set; } // found in the COA sheet, but needs to be validated
        public bool IsUserCreated { get; set; }
        public string Section { get; set; } // found in the COA sheet
        public string MasterTotals { get; set; } // found in the COA sheet
        public string AnalysisLine { get; set; } // found in the COA sheet
        public string CashGoLine { get; set; } // found in the COA sheet
        #endregion

        #region Extensions
        [Editable(false)]
        public LayoutRecord LayoutRecord { get; set; }

        [Editable(false)]
        public AccountAttributes Attributes
        {
            get
            {
                return ImportUtils.AttributesFromCOA(this);
            }
        }

        private IEnumerable<COAName> _COANames;

        [Editable(false)]
        public IEnumerable<COAName> COANames
        {
            get {
                // Null is replaced with an empty list on read, so this getter never returns null,
                // even after null has been assigned.
                if (_COANames == null)
                    _COANames = new List<COAName>();
                return _COANames; }
            set { _COANames = value; OnPropertyChanged("COANames"); }
        }

        public override bool IsValid()
        {
            // Runs the same checks the indexer reports per column, and any non-empty message makes
            // the row invalid.
            if (ValidateHeaderId() != string.Empty)
            {
                return false;
            }
            if (ValidateAccountName() != string.Empty)
            {
                return false;
            }

            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "HeaderId":
                        result = ValidateHeaderId();
                        break;
                    case "AccountName":
                        result = ValidateAccountName();
                        break;
                    default:
                        result = string.Empty;
                        break;
                } ;

                // Raised on every column lookup so that bindings to IsValid re-read it as
                // validation runs.
                OnPropertyChanged("IsValid");
                return result;
            }
        }

        private string ValidateHeaderId()
        {
            // For example, Id 12 with HeaderId 12 is rejected. A HeaderId of 0 skips this
            // self-reference check.
            if (this.HeaderId > 0 && this.HeaderId == this.Id)
            {
                return "Cannot be a child of oneself";
            }
            // User-created rows must have a parent, while other rows may keep HeaderId 0.
            if (HeaderId == 0 && IsUserCreated)
            {
                return "User created Header must be a child of another header";
            }
            return string.Empty;
        }

        private string ValidateAccountName()
        {
            // Checks the resolved name, so a per-entity-type name can satisfy this even when the
            // stored name is empty.
            if (string.IsNullOrEmpty(AccountName))
            {
                return "Header must have a name";
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like the AccountName getter but for an explicit entity type, ignoring
        /// NameSelector. Because entityType is dereferenced for each name, it must not be null when
        /// any names exist.
        /// </summary>
        public string GetAccountName(EntityType entityType)
        {
            if (COANames == null) return AccountName;
            COAName name = COANames
                          .FirstOrDefault(cn => cn.EntityTypeId == entityType.Id);
            if (name == null) return AccountName;
            return name.AccountName;
        }

        private NameSelector _NameSelector;

        [Editable(false)]
        public NameSelector NameSelector
        {
            get { return _NameSelector; }
            set
            {
                // The old selector is unsubscribed before the new one is hooked up, so a replaced
                // selector stops raising changes on this row. Assigning the same instance again
                // does nothing, which avoids subscribing twice.
                if (_NameSelector != value)
                {
                    if (_NameSelector != null)
                    {
                        _NameSelector.PropertyChanged -= NameSelector_PropertyChanged;
                    }
                    _NameSelector = value;
                    if (_NameSelector != null)
                    {
                        _NameSelector.PropertyChanged += NameSelector_PropertyChanged;
                    }
                    OnPropertyChanged("NameSelector");
                }
            }
        }

        private void NameSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any selector change can change which name AccountName resolves to, so listeners are
            // told to re-read it.
            OnPropertyChanged("AccountName");
        }

        [Editable(false)]
        public bool IsRoot { get { return Level == 1; } }

        #endregion

        #region Constructor(s)
        public COA():base() { }

        public COA(Sorting parent):base()
        {
            // The parent row's COA id becomes this row's HeaderId, so parent.COA must be set.
            this.HeaderId = parent.COA.Id;
            this.IsUserCreated = true;
        }

        internal COA ShallowCopy()
        {
            // MemberwiseClone copies references, so the copy shares its COANames collection and
            // NameSelector instance with the original.
            return (COA)this.MemberwiseClone();
        }

        #endregion

        public override string ToString()
        {
            return AccountName;
        }

    }

    public sealed class COARepository : RelationshipRepository<COA>
    {
        #region Constructor
        public COARepository() : base("COA")
        { }
        #endregion

        /// <summary>
        /// Rejects rows that are not user-created and requires a Sorting entry for the parent
        /// HeaderId. After the base insert assigns a positive Id, it places a new Sorting under the
        /// parent and returns true; otherwise it returns false.
        /// </summary>
        public override bool Create(COA item, bool keepCon = false, IDbTransaction transaction = null)
        {
            if(!item.IsUserCreated)
            {
                throw new ArgumentException("Cannot create a Header that is not set to user created");
            }
            // When clicking add header, build the header, get the parent, add it to the header. 
            // Retrieve the parent's sort from the sort table and insert a new sort that references this COA with no orderid 
            Sorting parent = new SortingRepository().Find(new { COAId = item.HeaderId }).FirstOrDefault();
            if(parent == null || parent.Id == 0)
            {
                throw new ArgumentException("Cannot create a Header that does not have a parent header");
            }
            base.Create(item, keepCon, transaction);

            if (item.Id > 0)
            {
                new SortingRepository().CreateInPlace(item, parent);
                return true;
            }

            return false;
        
        }

        public override bool Update(COA item, bool keepCon = false, IDbTransaction transaction = null)
        {
            if (!item.IsUserCreated)
            {
                throw new ArgumentException("Cannot save changes to a Header that is not user created");
            }
            return base.Update(item, keepCon, transaction);
        }

        /// <summary>
        /// Reads every name once; each COA's Where is deferred and re-filters the loaded list
        /// whenever COANames is enumerated.
        /// </summary>
        public override void AttachRelatedObjects(IEnumerable<COA> coas, bool keepCon = false)
        {
            IEnumerable<COAName> cOANames = new COANamesRepository().ReadAll(keepCon);
            foreach (COA coa in coas)
            {
                coa.COANames = cOANames.Where(n => n.COAId == coa.Id);
            }
        }

        public override void AttachRelatedObjects(COA coa, bool keepCon = false)
        {
            coa.COANames = new COANamesRepository().Find(new { COAId = coa.Id }, keepCon);
        }

        public void AttachLayoutRecord(IEnumerable<COA> coas, IEnumerable<LayoutRecord> layoutRecords, int TemplateId = 1)
        {
            foreach (COA coa in coas)
            {
                // Keeps the first layout record for this COA and template, or null when none
                // matches.
                coa.LayoutRecord = layoutRecords
                    .Where(l => l.COAId == coa.Id && l.ReportTemplateId == TemplateId)
                    .FirstOrDefault();
            }
        }
    }
}
