/*
 * Reads two firm report settings: the primary colour and the default template id. Here the licence
 * check sits inside the try. The HandledException catch rethrows it with a bare throw, so it is
 * never wrapped. Other failures are wrapped with the URL in Data.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Melrivex.Common.Cloud.Model;
using Serilog;

namespace Melrivex.Common.Cloud.Repositories
{
    public class ReportSettingsCloudRepository : CloudRepository
    {
        public async Task<Color> GetPrimaryColour()
        {
            string url = null;
            
            try
            {
                CheckLoggedIn();
                
                Log.Information("Retrieve primary colour");

                var api = new ApiService();

                url = "/reportsettings/colour";

                var colour = await api.GetHttpResponseAsync<StandardResponse<string>>(url);

                // Accepts HTML colour text. For example, "#1F4E79" gives R=31, G=78, B=121. Text
                // that cannot be parsed throws and ends in the wrapper below.
                return ColorTranslator.FromHtml(colour.Data);
            }
            catch (HandledException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve firm color", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }
        
        public async Task<Guid?> GetDefaultReportTemplateId()
        {
            string url = null;
            
            try
            {
                CheckLoggedIn();
                
                Log.Information("Retrieve primary colour");

                var api = new ApiService();

                url = "/reportsettings/defaultreporttemplate/id";

                // Data is a nullable Guid, so a JSON null is returned as null rather than causing
                // an error.
                var result = await api.GetHttpResponseAsync<StandardResponse<Guid?>>(url);

                return result.Data;
            }
            catch (HandledException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve firm default template", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }
    }
}
