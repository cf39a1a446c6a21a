/*
 * Holds one asset group row (an entity link, a name and two account ids) for the "AssetGroups"
 * table. Setters for Name and the two account ids raise OnPropertyChanged from the base class.
 * Validation runs through two private checks, used both by IsValid for the whole object and by the
 * string indexer for single columns, so both paths report the same rules.
 */
using Dapper;

namespace Melrivex.Common
{
    [Table("AssetGroups")]

    public class AssetGroup : EditableTableBase<AssetGroup>, ISortTableBase
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        [Editable(false)]
        public int? NullableId {
            get
            {
                if (this.Id == 0)
                {
                    return null;
                }
                else
                {
                    return this.Id;
                }
            }
            set
            {
                if (!value.HasValue)
                {
                    this.Id = 0;
                }
                else
                {
                    this.Id = value.Value;
                }
            }
        }
        
        public  int EntityId { get; set; }
        
        private string _Name;


        public  string Name { get{ return _Name;} set { _Name = value; OnPropertyChanged("Name"); } }


        private int _DepreciationAccountId;
        public int DepreciationAccountId { get { return _DepreciationAccountId; } set { _DepreciationAccountId = value; OnPropertyChanged("DepreciationAccountId"); } }
        private int _AccumulationAccountId;
        public int AccumulationAccountId { get { return _AccumulationAccountId; } set { _AccumulationAccountId = value; OnPropertyChanged("AccumulationAccountId"); } }

        /// <summary>
        /// Valid only when both the entity check and the name check return an empty message.
        /// </summary>
        public override bool IsValid()
        {
            if (!string.IsNullOrEmpty(ValidateEntityId()))
            { return false; }
            if (!string.IsNullOrEmpty(ValidateName()))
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

                    case "EntityId":
                        result = ValidateEntityId();
                        break;

                    case "Name":
                        result = ValidateName();

                        break;
                    default:
                        result = string.Empty;
                        break;
                }

                return result;

            }

        }

        /// <summary>
        /// An EntityId of 0 counts as no entity attached.
        /// </summary>
        private string ValidateEntityId()
        {
            if (this.EntityId == 0)
            {
                return "Asset group must have an attached entity";
            }
            return string.Empty;
        }

        /// <summary>
        /// Null and empty names fail, but a name made only of spaces passes.
        /// </summary>
        private string ValidateName()
        {
            if (string.IsNullOrEmpty(this.Name))
            {
                return "Name must not be blank";
            }
            return string.Empty;
        }
        public AssetGroup() { }

        /// <summary>
        /// Copies the entity's Id; passing a null entity throws a NullReferenceException here.
        /// </summary>
        public AssetGroup(Entity entity)
        {
            this.EntityId = entity.Id;
        }

    }


}
