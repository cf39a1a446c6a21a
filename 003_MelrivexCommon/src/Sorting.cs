/*
 * Represents one node of an account sorting tree that points either at a Line (LineId) or at a COA
 * (COAId). The node's kind depends on which id is set and which object is loaded. MemberOf reads
 * or moves the parent id through whichever object is attached. Children hang off ChildAccounts,
 * and a Filter set on a node is pushed down its whole subtree. FilteredChildAccounts and
 * ActiveChildAccounts give narrowed views of the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    public class Sorting : TableBase, ISortTableBase
    {
        public int Id { get; set; }

        private int _SortOrder;
        public int SortOrder {
            get
            {
                return _SortOrder;
            }
            set
            {
                if (_SortOrder != value)
                {
                    _SortOrder = value;
                    OnPropertyChanged(nameof(SortOrder));
                }
            }
        }

        public int? LineId { get; set; }
        [Editable(false)]
        public bool HasLineId
        {
            get
            {
                // Null and 0 both mean no line; HasCOAId below uses the same rule.
                return LineId == 0 || LineId == null ? false : true;
            }
        }

        public int? COAId { get; set; }
        [Editable(false)]
        public bool HasCOAId
        {
            get
            {
                return COAId == 0 || COAId == null ? false : true;
            }
        }

        private bool _IsExpanded;
        public bool IsExpanded
        {

            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));

            }
        }

        /// <summary>
        /// Shares _IsExpanded with IsExpanded but also saves the row at once through a new
        /// SortingRepository. It notifies only for itself, not for IsExpanded.
        /// </summary>
        [Editable(false)]
        public bool IsExpandedUpdate
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
                OnPropertyChanged(nameof(IsExpandedUpdate));
                new SortingRepository().Update(this);

            }
        }

        /// <summary>
        /// A valid kind needs exactly one of LineId and COAId set, with its object loaded. LineId 4
        /// with COAId null and Line loaded gives Line. Both ids set, neither set, or an id set
        /// without its object gives Error. The setter discards values.
        /// </summary>
        [Editable(false)]
        public virtual LineType Type
        {
            get
            {
                if (HasCOAId && HasLineId)
                {
                    return LineType.Error;
                }
                else if (HasCOAId == false && HasLineId == false)
                {
                    return LineType.Error;
                }
                else if (HasLineId && Line != null)
                {
                    return LineType.Line;
                }
                else if (HasCOAId && COA != null)
                {
                    return LineType.COA;
                }
                else
                {
                    return LineType.Error;
                }
            }
            set { }
        }

        [Editable(false)]
        public Line Line { get; set; }

        [Editable(false)]
        public COA COA { get; set; }

        /// <summary>
        /// The parent id: a loaded Line wins and gives its COAId, otherwise the COA's HeaderId,
        /// otherwise 0. Setting it writes to the same object and does nothing when neither is
        /// loaded.
        /// </summary>
        [Editable(false)]
        public int MemberOf
        {
            get
            {
                if(Line != null) { return Line.COAId; }
                if(COA != null) { return COA.HeaderId; }
                return 0;
            }
            set
            {
                if(Line != null) { Line.COAId = value; return; }
                if (COA != null) { COA.HeaderId = value; return; }
            }
        }


        private IEnumerable<Sorting> _ChildAccounts;
        [Editable(false)]
        public virtual IEnumerable<Sorting> ChildAccounts
        {
            get
            {
                return _ChildAccounts;
            }
            set
            {
                _ChildAccounts = value;
                OnPropertyChanged(nameof(ChildAccounts));
            }
        }

        bool IsActive
        {
            get
            {
                // A line is always active. A heading is active only if some descendant line is,
                // checked recursively. A heading with no ChildAccounts is inactive.
                switch (Type)
                {
                    case LineType.Line:
                        return true;
                    case LineType.COA:
                        if(ChildAccounts != null && ChildAccounts.Any(c => c.IsActive)) { return true; }
                        return false;
                    default:
                        return false;
                }

            }
        }


        /// <summary>
        /// Returns the children whose IsActive holds, or null when there are no children. The Where
        /// is lazy, so activity is re-evaluated each time the result is enumerated.
        /// </summary>
        [Editable(false)]
        public virtual IEnumerable<Sorting> ActiveChildAccounts
        {
            get
            {
                if (ChildAccounts != null)
                {
                    return ChildAccounts.Where(s => s.IsActive);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// With no filter, returns ChildAccounts unchanged, which may be null; otherwise returns
        /// the children that pass Filter.
        /// </summary>
        public IEnumerable<Sorting> FilteredChildAccounts
        {
            get
            {
                if (Filter == null)
                {
                    return ChildAccounts;
                }
                if (ChildAccounts != null)
                {
                    return ChildAccounts.Where(s => Filter(s));
                }
                else
                {
                    return null;
                }
            }
            
        }

        private Func<Sorting, bool> _filter;
        public Func<Sorting, bool> Filter
        {
            get
            {
                return _filter;
            }
            // Pushes the same predicate into each child, whose setter pushes it further, so the
            // whole loaded subtree shares one filter. Notifying FilteredChildAccounts lets views
            // re-read the narrowed list.
            set
            {
                _filter = value;
                if (ChildAccounts != null)
                {
                    ChildAccounts.ForEach(s => s.Filter = value);
                }
                OnPropertyChanged(nameof(Filter));
                OnPropertyChanged(nameof(FilteredChildAccounts));

            }
        }

        [Editable(false)]
        public string ClassificationId
        {
            get
            {
                // A loaded Line takes precedence over the COA; the result is null when neither is
                // loaded.
                if (Line != null)
                {
                    return Line.ClassificationId;
                } else if (COA != null)
                {
                    return COA.ClassificationId;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Prefers the COA name, then the line name with its number. Otherwise it lists the ids,
        /// where a null LineId or COAId prints as empty text.
        /// </summary>
        public override string ToString()
        {
            if (COA != null && COA.AccountName != null)
            {
                return "Sorting Account " + COA.AccountName.ToString();
            } else if (Line != null && Line.AccountNo != null && Line.AccountName != null)
            {
                return "Sorting Account" + Line.AccountName.ToString() + " (" + Line.AccountNo + ")";
            }  else
            {
                return "Sorting Id: " + Id.ToString() + ", SortOrder: " + SortOrder.ToString() + ", LineId: " + LineId.ToString() + ", COAId: " + COAId.ToString();
            }
        }
    }


}
