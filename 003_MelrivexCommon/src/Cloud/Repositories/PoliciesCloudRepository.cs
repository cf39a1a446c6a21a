/*
 * Reads accounting policies: the ordered list, the list with paragraphs, and one policy with its
 * settings. Each method uses the same pattern. The licence check runs before the try, so its
 * HandledException escapes directly. A new ApiService is created, and a HandledException from the
 * call passes through unchanged. That keeps texts such as the subscription message intact. Any
 * other exception is wrapped with the requested URL in Data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melrivex.Common.DTOs.SmartWorkpapers.Melrivex;
using Serilog;

namespace Melrivex.Common.Cloud.Repositories
{
    public class PoliciesCloudRepository : CloudRepository
    {
        public async Task<IEnumerable<OrderedPolicy>> GetPolicies()
        {
            CheckLoggedIn();

            string url = null;
            
            try
            {
                Log.Information("Retrieve accounting policies");

                var api = new ApiService();

                url = $"/reportsettings/policies";

                return await api.GetHttpResponseAsync<List<OrderedPolicy>>(url);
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
        /// Same as GetPolicies, but hits the "withparagraphs" endpoint and writes no log line.
        /// </summary>
        public async Task<IEnumerable<OrderedPolicy>> GetPoliciesWithParagraphs()
        {
            CheckLoggedIn();

            string url = null;
            
            try
            {
                var api = new ApiService();

                url = $"/reportsettings/policies/withparagraphs";

                return await api.GetHttpResponseAsync<List<OrderedPolicy>>(url);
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
        /// The id is placed in the path as given. For example, "abc" requests
        /// /reportsettings/policies/abc/withsettings.
        /// </summary>
        public async Task<OrderedPolicy> GetPolicy(string id)
        {
            CheckLoggedIn();

            string url = null;
            
            try
            {
                var api = new ApiService();

                url = $"/reportsettings/policies/{id}/withsettings";

                return await api.GetHttpResponseAsync<OrderedPolicy>(url);
            }
            catch (HandledException e)
            {
                // Rethrown so callers see the message built in ApiService rather than the generic
                // wrapper below.
                throw e;
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve accounting policy", e)
                {
                    Data = {{"Url", url}}
                };
            }
        }
    }
}
