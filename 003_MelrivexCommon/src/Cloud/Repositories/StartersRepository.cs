/*
 * Lists active starter files for the configured product and downloads one as an .xltx file to a
 * temp path. GetStarters checks the licence inside the try, rethrows a HandledException, and wraps
 * other errors with the URL. GetStarterPath handles a missing licence differently: it shows a
 * message box and returns null without calling the API. Once licensed, the download URL comes from
 * the API's StandardResponse envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Melrivex.Common.Cloud.Model;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Serilog;

namespace Melrivex.Common.Cloud.Repositories
{
    public class StartersRepository : CloudRepository
    {
        public async Task<IEnumerable<Starter>> GetStarters()
        {
            string url = null;
            try
            {
                CheckLoggedIn();

                Log.Information("Retrieve list of starter files");

                var api = new ApiService();

                url = $"/starters/byproduct/{Config.MelrivexProductId}/active";

                var starters = await api.GetHttpResponseAsync<List<Starter>>(url);

                // The newest PeriodDate comes first. The ordering is deferred and applied when the
                // result is enumerated.
                return starters.OrderByDescending(s => s.PeriodDate);
            }
            catch (HandledException h)
            {
                throw h;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get list of starter files", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }

        public async Task<string> DownloadStarter(Guid id)
        {
            var path = await GetStarterPath(id);

            var downloadpath = path;

            // The download blocks, so it runs on the thread pool, and the file is saved with the
            // "xltx" extension.
            return await Task.Run(() => Download(downloadpath, "xltx"));
        }

        private async Task<string> GetStarterPath(Guid id)
        {
            string url = null;
            
            // Unlike the other repositories, this does not throw when unlicensed. It shows a
            // message and returns null.
            if (Licensing.Service.IsLicensed == false)
            {
                MessageBox.Show("Please login prior to trying this action");
                return null;
            }
            
            try
            {

                var api = new ApiService();

                url = $"/starters/{id}/download";

                var result = await api.GetHttpResponseAsync<StandardResponse<string>>(url);

                return result.Data;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to get download path for Starter file", e)
                {
                    Data =
                    {
                        {"Url", url},
                        {"StarterId", id}
                    }
                };
            }
        }
    }
}
