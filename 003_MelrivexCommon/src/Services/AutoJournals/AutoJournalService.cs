/*
 * Runs the journal generators in list order over one dataset, collecting each failure so a failing
 * generator doesn't stop the next, then throws one exception that joins every message with ". ".
 * Execute checks cancellation before each generator and rethrows it at once; CopyConfiguration has
 * no cancellation. Both report 0.1 at the start and scale the count of completed generators into
 * the range 0.1 to 1.0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melrivex.Common.Services.AutoJournals
{
    /// <summary>
    /// Runs the depreciation generator first, then the distribution generator, over one dataset,
    /// so the profit shared out is net of this run's depreciation.
    /// </summary>
    public class AutoJournalService
    {
        private readonly List<IAutoJournalService> services;

        public AutoJournalService(DataSet dataset)
        {
            services = new List<IAutoJournalService>
            {
                new DepreciationJournalService(dataset),
                new DistributionJournalService(dataset)
            };
        }

        public void Execute(IProgress<double> progress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var errors = new List<string>();

            progress?.Report(0.1);

            var maxProgress = services.Count;
            var currProgress = 1;
            
            foreach (var service in services)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    service.Execute();
                    // With two generators the reports are 0.55 then 1.0; a failed generator skips
                    // its report and doesn't advance the counter, so if the first fails the second
                    // reports 0.55 and 1.0 is never reached.
                    progress?.Report((double)(currProgress / (double)maxProgress) * 0.9 + 0.1);
                    currProgress++;
                }
                catch (OperationCanceledException) { throw; }
                catch (Exception ex)
                {
                    errors.Add($"{ex.Message}");
                }
            }

            if (errors.IsEmpty() == false)
                throw new Exception("Error processing automatic journals. " + string.Join(". ", errors));
        }

        public void CopyConfiguration(DataSet copyFromDataset, IProgress<double> progress = null)
        {
            var errors = new List<string>();

            progress?.Report(0.1);

            var maxProgress = services.Count;
            var currProgress = 1;

            foreach (var service in services)
            {
                try
                {
                    // Same error collection as Execute, but every generator is attempted even
                    // after a failure.
                    service.CopyConfiguration(copyFromDataset);
                    progress?.Report((double)(currProgress / (double)maxProgress) * 0.9 + 0.1);
                    currProgress++;
                }
                catch (Exception ex)
                {
                    errors.Add($"{ex.Message}");
                }
            }

            if (errors.IsEmpty() == false)
                throw new Exception("Error processing automatic journals. " + string.Join(". ", errors));
        }

    }
}
