/*
 * Internal contract with Execute and CopyConfiguration, which takes the DataSet to copy from.
 */
using System.Data;

namespace Melrivex.Common.Services.AutoJournals
{
    internal interface IAutoJournalService
    {
        void Execute();
        void CopyConfiguration(DataSet copyFromDataSet);        
    }
}
