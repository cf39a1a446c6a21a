/*
 * Lists report templates and provides a local copy of a template file. GetTemplate checks the
 * cache folder first. On a miss, DownloadTemplate asks the API for a download URL, downloads the
 * file to a temp path on a worker thread, and moves it into the cache. The list and the URL lookup
 * both check the licence before calling the API.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Melrivex.Common.Cloud.Model;
using Melrivex.Common.DTOs.SmartWorkpapers.Melrivex;
using Serilog;

namespace Melrivex.Common.Cloud.Repositories
{
    using ReportTemplate = Melrivex.Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate;

    public class ReportTemplatesCloudRepository : CloudRepository
    {
        public async Task<IEnumerable<ReportTemplate>> GetReportTemplates()
        {
            CheckLoggedIn();

            string url = null;
            
            try
            {
                Log.Information("Retrieving layout rules");

                var api = new ApiService();

                url = $"/reportsettings/reporttemplates";

                // A HandledException from here is rethrown as is; other errors are wrapped with
                // the URL.
                return await api.GetHttpResponseAsync<List<ReportTemplate>>(url);
            }
            catch (HandledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve report templates", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }

        /// <summary>
        /// Cache lookup: a name-plus-version file under LocalApplicationData\Melrivex. A new
        /// version gets a new file name, so stale copies are never returned.
        /// </summary>
        public async Task<string> GetTemplate(ReportTemplate template)
        {
            var path = GetTemplatePath(template);

            if (File.Exists(path))
            {
                return path;
            }

            return await DownloadTemplate(template);
        }

        /// <summary>
        /// For example, Name "Annual", Version 3 and a StoragePath ending ".dotx" give
        /// LocalApplicationData\Melrivex\Annual_3.dotx.
        /// </summary>
        private string GetTemplatePath(ReportTemplate template)
        {
            var extension = Path.GetExtension(template.StoragePath);
            
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melrivex",
                    $"{template.Name}_{template.Version}{extension}");
        }

        private async Task<string> DownloadTemplate(ReportTemplate template)
        {
            // The extension is taken from StoragePath, so the downloaded file keeps its real type.
            var extension = Path.GetExtension(template.StoragePath);
            
            var downloadpath = await GetTemplateDownloadPath(template.Id);

            // Run on the thread pool because Download blocks while WebClient fetches the file.
            var path = await Task.Run(() => Download(downloadpath, extension));
            
            try
            {
                var copyPath = GetTemplatePath(template);
                    
                // If the move fails with an IOException, for example because the target already
                // exists or the folder is missing, the temp path is returned instead. The caller
                // still gets a usable file.
                File.Move(path, copyPath);

                return copyPath;
            }
            catch (IOException)
            {
                return path;
            }
        }
        
        private async Task<string> GetTemplateDownloadPath(Guid id)
        {
            string url = null;
            
            // Called outside the try, so a licence HandledException is not wrapped.
            CheckLoggedIn();
            
            try
            {
                var api = new ApiService();

                url = $"/reportsettings/reporttemplates/{id}/download";

                return (await api.GetHttpResponseAsync<StandardResponse<string>>(url)).Data;
            }
            catch (Exception e)
            {
                // Every failure here, including a HandledException from the API, is wrapped. The
                // template id is stored under the Data key "StarterId".
                throw new Exception("Failed to get download path for Report Template file", e)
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
