/*
 * Describes an import source stored in the Sources table: its name, file, credentials, server
 * setting and source type, with property-change notification for data binding. Validation covers
 * only Name and TypeId, and IsValid and the column indexer share the same two checks. SourceType
 * is marked Editable(false) and is filled by SourceRepository or by the int constructor. APIType
 * and ImageFile are derived from it.
 */
using Dapper;
using System;

namespace Melrivex.Common
{
    [Table("Sources")]
    public class Source : EditableTableBase<Source>, ITableBase
    {
        private string _Name;
        private string _FileName;
        private string _Username;
        private string _Password;
        private string _myobServer;
        private int? _DefaultDivisionId;
        private AccountSystem _AccountSystem;

        public int Id { get; set; }
        public string Name
        {
            get { return _Name; }
            // PropertyChanged is raised only when the value actually changes, whereas the Username
            // and Password setters raise it on every assignment.
            set { if (_Name != value) { _Name = value; OnPropertyChanged("Name"); } }
        }

        public int TypeId { get; set; }

        public string FileId { get; set; }

        public string FileName
        {
            get { return _FileName; }
            // HasFileName is computed from FileName, so it is notified at the same time.
            set { if (_FileName != value) { _FileName = value; OnPropertyChanged("FileName"); OnPropertyChanged("HasFileName"); } }
        }

        [Editable(false)]
        public bool HasFileName
        {
            get
            {
                if (string.IsNullOrEmpty(FileName)) { return false; }
                else { return true; }
            }
        }

        public string Username
        {
            get { return _Username; }
            set { _Username = value; OnPropertyChanged("Username"); }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; OnPropertyChanged("Password"); }
        }

        public bool IsMYOBCloud { get; set; }

        /// <summary>
        /// A null backing field stands for the default server string. The setter stores null for
        /// that default or for blank input, and the getter hands the default back, so only a
        /// non-default server is kept.
        /// </summary>
        public string MyobServer
        {
            get { return _myobServer ?? "http://localhost:8080"; }
            set
            {
                if (value == "http://localhost:8080" || string.IsNullOrWhiteSpace(value))
                { _myobServer = null; }
                else
                { _myobServer = value; }
            }
        }

        public bool IncludeNulls { get; set; }


        public string AccessToken { get; set; }


        public int? DefaultDivisionId
        {
            get { return _DefaultDivisionId; }
            set { _DefaultDivisionId = value; OnPropertyChanged("DefaultDivisionId"); }
        }

        public AccountSystem AccountSystem
        {
            get { return _AccountSystem; }
            set { if (_AccountSystem != value) { _AccountSystem = value; OnPropertyChanged("AccountSystem"); } }
        }


        [Editable(false)]
        public SourceTypes SourceType { get; set; }

        [Editable(false)]
        public APIType APIType
        {
            // Worked out from SourceType through Import.GetAPIType on every read.
            get { return Import.GetAPIType(SourceType); }
        }

        [Editable(false)]
        public string ImageFile
        {
            get
            {
                // Null until a SourceType has been attached.
                if (SourceType != null)
                { return SourceType.ImageFile; }
                else
                { return null; }
            }
        }

        /// <summary>
        /// Any non-empty message from either check makes the source invalid.
        /// </summary>
        public override bool IsValid()
        {
            if (ValidateName() != string.Empty) { return false; }
            if (ValidateTypeId() != string.Empty) { return false; }

            return true;
        }

        /// <summary>
        /// Returns the error message for Name or TypeId and an empty string for any other column.
        /// Each lookup also raises PropertyChanged for IsValid, so bound validity indicators
        /// refresh.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string error = null;

                switch (columnName)
                {
                    case "Name":
                        error = ValidateName();
                        break;
                    case "TypeId":
                        error = ValidateTypeId();
                        break;
                    default:
                        error = string.Empty;
                        break;
                }

                OnPropertyChanged("IsValid");

                return error;
            }
        }

        private string ValidateName()
        {
            if (string.IsNullOrEmpty(Name))
            { return "Name must not be blank"; }
            else
            { return string.Empty; }
        }

        private string ValidateTypeId()
        {
            // An unset TypeId of 0 fails this check.
            if (TypeId < 1)
            { return "Source must have a selected Source Type"; }
            else
            { return string.Empty; }
        }


        public Source() : base()
        {

        }

        /// <summary>
        /// Loads the type at once through SourceTypesRepository and makes the source cloud-based by
        /// default.
        /// </summary>
        public Source(int sourceTypeId) : this()
        {
            TypeId = sourceTypeId;
            SourceType = (new SourceTypesRepository()).FindById(sourceTypeId, false);
            IsMYOBCloud = true;
        }

        /// <summary>
        /// Sets IsMYOBCloud to true without assigning a type; the value of defaults is not read.
        /// </summary>
        public Source(bool defaults)
        {
            IsMYOBCloud = true;
        }

    }
}
