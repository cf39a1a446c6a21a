/*
 * Turns each import row into an Asset and saves the valid ones in one bulk write, returning a text
 * report of what was imported and what was rejected. ImportAssets walks the rows in order and
 * resolves each row's asset group through GetAssetGroup, which shares a growing list of the
 * entity's groups and creates missing ones. It maps the method codes with GetMethod and GetPool,
 * recalculates depreciation per asset, and only calls BulkSave after every row has been processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melrivex.Common
{
    /// <summary>
    /// Repository for managing the <seealso cref="AssetImport"/> and <seealso cref="AssetImportRecord"/> objects
    /// </summary>
    public class AssetImportRepository
    {
        /// <summary>
        /// Imports the assets supplied by the <seealso cref="AssetImport"/> object, updating the given progress indicator
        /// </summary>
        public string ImportAssets(AssetImport import, IProgress<double> progress = null)
        {
            // IsValid requires Entity, Year and AssetImportRecords to all be non-null, so the code
            // below can use them without checks.
            if (import == null || !import.IsValid())
                throw new Exception("You have not supplied a valid import object");

            var groupRepo = new AssetGroupRepository();
            // The entity's groups are loaded once up front; GetAssetGroup appends newly created
            // groups to this same list so later rows reuse them.
            var foundgroups = groupRepo.Find(new { EntityId = import.Entity.Id }).ToList();

            var repo = new AssetRepository();

            var i = 1;
            // Row count used as the denominator of the progress fraction reported after each row.
            var total = import.AssetImportRecords.Count();

            var assets = new List<Asset>();
            var message = new StringBuilder();
            var successes = new List<string>();
            var failures = new List<string>();

            foreach (var a in import.AssetImportRecords)
            {
                var asset = new Asset(GetAssetGroup(foundgroups, import.Entity, a.AssetGroup));
                asset.Name = a.AssetName;
                asset.Identifier = a.Identifier;
                asset.AcquisitionDate_DateTime = a.AcquisitionDate;

                asset.Taxation.CommenceDepreciationDate_DateTime = a.AcquisitionDate;
                asset.Accounting.CommenceDepreciationDate_DateTime = a.AcquisitionDate;

                asset.Taxation.Cost = a.TaxCost;
                // Opening balances start switched on and are switched off further down for assets
                // acquired inside the import year.
                asset.Taxation.ProvideOpeningBalances = true;
                asset.Taxation.OpeningCarryingAmount = a.TaxOWDV;
                asset.Taxation.Rate = a.TaxRate;
                asset.Taxation.DepreciationMethod = GetMethod(a.TaxMethod);
                asset.Taxation.DepreciationPool = GetPool(a.TaxMethod);
                asset.Taxation.PrivatePercent = a.TaxPvt;

                // When IdenticalTaxAndAccounting is set, the accounting side copies the tax cost,
                // opening value, rate, method and pool and ignores the Acc fields; PrivatePercent
                // is only ever set on the taxation side.
                asset.Accounting.Cost = import.IdenticalTaxAndAccounting ? a.TaxCost : a.AccCost;
                asset.Accounting.ProvideOpeningBalances = true;
                asset.Accounting.OpeningCarryingAmount = import.IdenticalTaxAndAccounting ? a.TaxOWDV : a.AccOWDV;
                asset.Accounting.Rate = import.IdenticalTaxAndAccounting ? a.TaxRate : a.AccRate;
                asset.Accounting.DepreciationMethod = import.IdenticalTaxAndAccounting ? GetMethod(a.TaxMethod) : GetMethod(a.AccMethod);
                asset.Accounting.DepreciationPool = import.IdenticalTaxAndAccounting ? GetPool(a.TaxMethod) : GetPool(a.AccMethod);


                // An asset acquired inside the import year is depreciated from cost, so it gets no
                // opening balances; an older asset keeps the OWDV opening balances and starts
                // calculating from the import year.
                if (a.AddedInYear())
                {
                    asset.Taxation.ProvideOpeningBalances = false;
                    asset.Accounting.ProvideOpeningBalances = false;
                }
                else
                {
                    asset.Taxation.CommenceCalculationYear = import.Year.Id;
                    asset.Accounting.CommenceCalculationYear = import.Year.Id;
                }

                // Rows that fail validation are neither recalculated nor saved; they only appear
                // in the failure list.
                if (asset.IsValid())
                {
                    // Depreciation is recalculated in memory before saving, using the single-asset
                    // overload.
                    repo.RecalculateDepreciation(asset);
                    assets.Add(asset);

                    successes.Add($"Imported {asset.Name} acquired on {asset.AcquisitionDate_Display}");
                }
                else
                {
                    failures.Add($"Failed to import {asset.Name} acquired on {asset.AcquisitionDate_Display} for reason/s: {asset.ValidationErrors()}");
                }

                // Reports the fraction of rows done, e.g. after the third of four rows it reports
                // 3/4 = 0.75; the counter only advances when a progress object is supplied.
                if (progress != null) { progress.Report((double)i / (double)total); i++; }
            }

            // Only the valid assets are written, in one call; progress is forced to 1 afterwards
            // whatever the result.
            var dbres = repo.BulkSave(assets);
            if (progress != null) progress.Report(1);

            if (dbres)
            {
                var isfails = failures.Count() > 0;
                // The word "all " is only inserted when no row failed, e.g. "Successfully imported
                // all 5 asset/s".
                message.Append($"Successfully imported {(isfails ? String.Empty : "all ")}{successes.Count()} asset/s");
                message.Append(System.Environment.NewLine);
                message.Append(String.Join(System.Environment.NewLine, successes.ToArray()));

                if (isfails)
                {
                    message.Append(System.Environment.NewLine);
                    message.Append(System.Environment.NewLine);
                    message.Append($"Failed to imported {failures.Count()} asset/s");
                    message.Append(System.Environment.NewLine);
                    message.Append(String.Join(System.Environment.NewLine, failures.ToArray()));
                }
            }
            else
            {
                // When the bulk write fails, the per-row success and failure lists are left out of
                // the report.
                message.Append("Write to database failed.");
            }

            return message.ToString();
        }

        /// <summary>
        /// Helper method to either find the asset group, or to create a new one for that name. 
        /// </summary>
        private AssetGroup GetAssetGroup(List<AssetGroup> groups, Entity entity, string name)
        {
            // Groups are matched on an exact, case-sensitive Name comparison.
            var x = groups.FirstOrDefault(g => g.Name == name);
            if (x != null)
            {
                return x;
            }
            else
            {
                // A missing group is saved straight away, outside the bulk write, so it exists
                // even if the row that needed it later fails validation or the bulk write fails.
                var repo = new AssetGroupRepository();
                x = new AssetGroup(entity);
                x.Name = name;
                repo.Save(x);
                groups.Add(x);
            }
            return x;
        }

        /// <summary>
        /// Helper method for figuring out the import method enumeration from the Accmethod/tax method import field
        /// </summary>
        private DepreciationMethod GetMethod(string method)
        {
            // Codes are matched case-sensitively; any other value, including null or lower-case
            // codes, falls through to None.
            switch (method)
            {
                case "PC":
                    return DepreciationMethod.PrimeCost;
                case "DV":
                    return DepreciationMethod.DimishingValue;
                case "IWO":
                    return DepreciationMethod.ImmediateWriteOff;
                case "M":
                    return DepreciationMethod.Manual;
                case "CWD":
                    return DepreciationMethod.CapitalWorksDeductions;
                // The three pool codes all give the Pool method; GetPool then tells them apart.
                case "GP":
                    return DepreciationMethod.Pool;
                case "LVP":
                    return DepreciationMethod.Pool;
                case "SDP":
                    return DepreciationMethod.Pool;
                default:
                    return DepreciationMethod.None;
            }
        }
        /// <summary>
        /// Helper method for figuring out the import pool enumeration from the Accmethod/tax method import field
        /// </summary>
        private DepreciationPool GetPool(string method)
        {
            switch (method)
            {
                case "GP":
                    return DepreciationPool.GeneralPool;
                case "LVP":
                    return DepreciationPool.LowValuePool;
                case "SDP":
                    return DepreciationPool.SoftwareDevelopmentPool;
                default:
                    return DepreciationPool.None;
            }
        }
    }
}
