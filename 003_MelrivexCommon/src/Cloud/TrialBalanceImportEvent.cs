/*
 * Usage event named "TrialBalanceImport". The API type is stored as its enum name, so APIType.Xero
 * gives "Xero", and the default gives "None".
 */
namespace Melrivex.Common.Cloud
{
    public class TrialBalanceImportEvent : ReportEventBase
    {
        public string ImportType { get; set; }
        public string APIType { get; set; }
        
        public TrialBalanceImportEvent(string importType, Melrivex.Common.APIType apiType = Melrivex.Common.APIType.None) : base("TrialBalanceImport")
        {
            ImportType = importType;
            APIType = apiType.ToString();
        }
    }
}
