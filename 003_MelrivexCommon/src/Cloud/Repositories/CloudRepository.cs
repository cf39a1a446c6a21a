/*
 * Base for the cloud repositories. It gives them a CloudConfig, a licence check that throws
 * HandledException, and a blocking file download to a temporary path.
 */
using System;
using System.IO;
using System.Net;

namespace Melrivex.Common.Cloud.Repositories
{
    public abstract class CloudRepository
    {
        protected readonly CloudConfig Config;

        protected CloudRepository()
        {
            Config = new CloudConfig();
        }
        
        protected void CheckLoggedIn()
        {
            if (Licensing.Service.IsLicensed == false)
            {
                throw new HandledException("Please login first");
            }
        }

        protected string Download(string url, string fileExtension = "xlsx")
        {
            var webClient = new WebClient();
            
            // The download goes to the temp name with a new extension. For example, tmpAB12.tmp
            // becomes tmpAB12.xlsx.
            var path = Path.ChangeExtension(Path.GetTempFileName(), fileExtension);

            try
            {
                webClient.DownloadFile(new Uri(url), path);
            }
            catch (Exception ex)
            {
                // Any download failure, including a malformed URL, becomes this wrapping
                // exception.
                throw new Exception("Failed to download document.", ex);
            }

            return path;
        }
    }
}
