/*
 * Fetches the firm's layout rules from /reportsettings/layoutrules. The licence check runs before
 * the try, so its HandledException reaches the caller directly. A HandledException from the API is
 * rethrown unchanged, and any other error is wrapped with the URL stored in Data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivex.Common.Cloud.Model;
using Melrivex.Common.DTOs.SmartWorkpapers.Melrivex;
using Serilog;

namespace Melrivex.Common.Cloud.Repositories
{
    public class LayoutRulesCloudRepository : CloudRepository
    {
        public async Task<IEnumerable<LayoutRule>> GetRules()
        {
            CheckLoggedIn();

            string url = null;
            
            try
            {
                Log.Information("Retrieving layout rules");

                var api = new ApiService();

                url = $"/reportsettings/layoutrules";

                return await api.GetHttpResponseAsync<List<LayoutRule>>(url);
            }
            catch (HandledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve firm policies", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }

        /// <summary>
        /// Hides CloudRepository.CheckLoggedIn, so the GetRules call above binds to this one and
        /// its message.
        /// </summary>
        void CheckLoggedIn()
        {
            if (Licensing.Service.IsLicensed == false)
            {
                throw new HandledException("Please login prior to retrieving accounting policies");
            }
        }
    }
}
