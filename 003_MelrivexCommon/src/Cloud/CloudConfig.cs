/*
 * Reads API, site, product and identity settings once, through Config.Config.GetValue, into
 * read-only fields. Guid.Parse and int.Parse throw when the values are not valid GUID or integer
 * text. Building an ApiService, LicensingService or any CloudRepository creates one of these, so a
 * bad setting surfaces there.
 */
using System;
using Melrivex.Common.Config;

namespace Melrivex.Common.Cloud
{
    public class CloudConfig
    {
        public readonly string ApiBaseUrl;
        public readonly string SiteBaseUrl;
        public readonly Guid MelrivexProductId;
        public readonly int MelrivexExcelProductId;

        public readonly string IdentityClientId;
        public readonly string IdentityServerUrl;
        public readonly string IdentityScopes;

        public CloudConfig()
        {
            ApiBaseUrl = Config.Config.GetValue("ApiBaseUrl");
            SiteBaseUrl = Config.Config.GetValue("SiteBaseUrl");
            MelrivexProductId = Guid.Parse(Config.Config.GetValue("MelrivexProductId"));
            MelrivexExcelProductId = int.Parse(Config.Config.GetValue("MelrivexExcelProductId"));

            IdentityClientId = Config.Config.GetValue("IdentityClientId");
            IdentityServerUrl = Config.Config.GetValue("IdentityServerUrl");
            IdentityScopes = Config.Config.GetValue("IdentityScopes");
        }
    }
}
