/*
 * Write-off and reset commands for the depreciation pool detail screen, one pair for taxation
 * records and one pair for accounting records. Each command parses its parameter
 * case-insensitively into a DepreciationPool and acts only on the view model's records for that
 * pool. It then calls CalculateTotals, which refreshes the balances and written-off amounts that
 * CanExecute reads. The taxation commands carry the accounting records along while the pool's
 * Differs flag is false. The accounting commands are enabled only while that flag is true, so the
 * accounting side changes on its own only for a pool marked as differing.
 */
using Melrivex.Common;
using System;
using System.Linq;
using System.Windows;

namespace Melrivex.Views.PoolManagement
{
    class WriteOffTaxationCommand : CommandBase
    {
        private readonly PoolDetailViewModel ViewModel;

        public WriteOffTaxationCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            DepreciationPool pool;

            // For example, a parameter of "generalpool" parses to GeneralPool; text that names no
            // member leaves the command doing nothing.
            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                Pools.WriteOff(ViewModel.TaxationRecords.Where(r => r.DepreciationPool == pool));
                // Accounting records of the same pool are written off as well only while that
                // pool's Differs flag is false, which keeps the two sides equal.
                if (!(pool == DepreciationPool.LowValuePool ? ViewModel.LowValuePoolDiffers : ViewModel.GeneralPoolDiffers))
                    Pools.WriteOff(ViewModel.AccountingRecords.Where(r => r.DepreciationPool == pool));
                // Refreshes the balances and written-off amounts that the CanExecute methods
                // compare with zero.
                ViewModel.CalculateTotals();
            }
        }

        public override bool CanExecute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                // A tax write-off is offered only while the pool still has a non-zero tax balance;
                // any other pool, or a parameter that does not parse, disables it.
                if (pool == DepreciationPool.GeneralPool)
                    return ViewModel.GPTaxBal != 0;
                if (pool == DepreciationPool.LowValuePool)
                    return ViewModel.LVPTaxBal != 0;
            }
            return false;
        }
    }

    class WriteOffAccountingCommand : CommandBase
    {
        private readonly PoolDetailViewModel ViewModel;

        public WriteOffAccountingCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                Pools.WriteOff(ViewModel.AccountingRecords.Where(r => r.DepreciationPool == pool));
                ViewModel.CalculateTotals();
            }
        }

        public override bool CanExecute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                // Accounting records change on their own only when the pool is flagged as
                // differing; otherwise they follow the taxation commands.
                if (pool == DepreciationPool.GeneralPool)
                    return ViewModel.GeneralPoolDiffers && ViewModel.GPAccBal != 0;
                if (pool == DepreciationPool.LowValuePool)
                    return ViewModel.LowValuePoolDiffers && ViewModel.LVPAccBal != 0;
            }
            return false;
        }
    }

    class ResetTaxationCommand : CommandBase
    {
        private readonly PoolDetailViewModel ViewModel;

        public ResetTaxationCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                Pools.Reset(ViewModel.TaxationRecords.Where(r => r.DepreciationPool == pool));
                // Mirrors the write-off: while the pool's Differs flag is false, the accounting
                // records are reset along with the taxation ones. Any pool other than LowValuePool
                // uses the general pool's flag.
                if (!(pool == DepreciationPool.LowValuePool ? ViewModel.LowValuePoolDiffers : ViewModel.GeneralPoolDiffers))
                    Pools.Reset(ViewModel.AccountingRecords.Where(r => r.DepreciationPool == pool));
                ViewModel.CalculateTotals();
            }
        }

        public override bool CanExecute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                // A reset is offered only when the pool has a non-zero taxation written-off
                // amount.
                if (pool == DepreciationPool.GeneralPool)
                    return ViewModel.GPTaxWO != 0;
                if (pool == DepreciationPool.LowValuePool)
                    return ViewModel.LVPTaxWO != 0;
            }
            return false;
        }
    }

    class ResetAccountingCommand : CommandBase
    {
        private readonly PoolDetailViewModel ViewModel;

        public ResetAccountingCommand(PoolDetailViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                // Resets only the accounting side of the pool and leaves the taxation records as
                // they are.
                Pools.Reset(ViewModel.AccountingRecords.Where(r => r.DepreciationPool == pool));
                ViewModel.CalculateTotals();
            }
        }

        public override bool CanExecute(object parameter)
        {
            DepreciationPool pool;

            if (Enum.TryParse(parameter.ToString(), true, out pool))
            {
                // Needs both the Differs flag and a non-zero accounting write-off for that pool.
                if (pool == DepreciationPool.GeneralPool)
                    return ViewModel.GeneralPoolDiffers && ViewModel.GPAccWO != 0;
                if (pool == DepreciationPool.LowValuePool)
                    return ViewModel.LowValuePoolDiffers && ViewModel.LVPAccWO != 0;
            }
            return false;
        }
    }
}
