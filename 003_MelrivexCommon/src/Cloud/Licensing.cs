/*
 * Holds the application's single login and licence state, and runs sign-in through AuthClient.
 * Licensing.Service is one shared instance: ApiService reads its token and claims, the
 * repositories read IsLicensed, and the usage events read the user and firm. The login methods
 * store AuthClient's result, then GetLicensePackageInfo calls the licensing API to fill in user,
 * firm and licence details. Errors go to ProcessError, which either clears state with the error
 * text or starts the MFA flow. IsLoggedIn must be set before GetLicensePackageInfo runs, because
 * ApiService refuses requests otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using BusinessFitness.Identity.DesktopClient;
using Newtonsoft.Json;
using Melrivex.Common.Cloud.Model;
using Melrivex.Common.Config;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Serilog;
using Address = Melrivex.Common.DTOs.SmartWorkpapers.Address;
using Console = System.Console;

// ReSharper disable RedundantIfElseBlock

namespace Melrivex.Common.Cloud
{
    public static class Licensing
    {
        /// <summary>
        /// Built when the type is first used. Its constructor builds CloudConfig and ApiService, so
        /// configuration errors are thrown at that moment.
        /// </summary>
        public static readonly LicensingService Service = new LicensingService();
    }

    public class LicensingService
    {   
        private readonly AuthClient _client;
        private readonly ApiService _apiService;
        private readonly CloudConfig _config;
        /// <summary>
        /// Identity server page for enabling an authenticator, with a query asking for logout once
        /// done.
        /// </summary>
        private readonly string _activateMfaUrl;
        
        public Guid? UserId { get; private set; }
        public string UserDisplay  { get; private set; }
        public string Email { get; private set; }
        
        /// <summary>
        /// Set only from AuthClient login results or by the MFA flow. ClearLoggedInDetails leaves
        /// it unchanged.
        /// </summary>
        public bool IsLoggedIn { get; private set; }

        public string Firm { get; private set; }
        public Guid? FirmId { get; private set; }
        Address _firmAddress = new Address();
        public Address FirmAddress { get => _firmAddress; set => _firmAddress = value; }
        
        public bool IsLicensed { get; private set; }
        public string LicenseMessage { get; private set; }

        public LicensingService()
        {
            _apiService = new ApiService();
            _config = new CloudConfig();
            _client = new AuthClient(_config.IdentityServerUrl, _config.IdentityClientId, _config.IdentityScopes, "Melrivex", true);
            _activateMfaUrl = $"{_config.IdentityServerUrl}/Manage/EnableAuthenticator?logoutOnComplete=true";
        }
        
        /// <summary>
        /// When logged in, fetches the licence package for the Excel product id and copies the
        /// user, firm and licence fields from it. When not logged in, it clears them. Any error,
        /// including the MFA exceptions from ApiService, is passed to ProcessError.
        /// </summary>
        private async Task GetLicensePackageInfo()
        {
            try
            {
                if (IsLoggedIn)
                {
                    var result = await _apiService.GetHttpResponseAsync<LicensingPackage>
                        ($"/licensing/{_config.MelrivexExcelProductId}");
                    
                    UserId = result.User.Id;
                    UserDisplay = result.User.FullName;
                    Email = result.User.Email;
                    
                    Firm = result.Firm.Name;
                    FirmId = result.Firm.Id;
                    FirmAddress = result.Firm.Address;

                    // IsLicensed gates every repository call. It also makes the login methods
                    // return early.
                    IsLicensed = result.IsLicensed;
                    LicenseMessage = result.LicensedMessage;
                }
                else
                {
                    ClearLoggedInDetails();
                }
            }
            catch (Exception e)
            {
                await ProcessError(e);
            }
        }

        private async Task ProcessError(Exception e)
        {
            Log.Error(e, "Error attempting login");

            // These two exception types come from ApiService.GetHttpClient when the token lacks
            // MFA.
            if (e is NoMfaException || e is NotSignedInWithMfaException)
            {
                await MfaRedirect(e is NotSignedInWithMfaException);
            }
            else
            {
                ClearLoggedInDetails(e.Message);
            }
        }

        private async Task MfaRedirect(bool hasMfaEnabled)
        {
            // MFA is enabled but was not used: force a single sign-off, then sign in again
            // interactively.
            if (hasMfaEnabled)
            {
                await Logout(true);
                
                await LoginAsync();
            }
            else
            {
                ClearLoggedInDetails();
            
                var result = MessageBox.Show("This service requires that you log in with Multi Factor Authentication. Would you like to set up 2FA now?",
                    "Smart Workpapers", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                if (result == DialogResult.Yes)
                {
                    IsLoggedIn = false;
                    // Drops the stored token, so the next login starts fresh after the user
                    // enables MFA in the browser page opened next.
                    _client.ClearStoredToken();
                    Process.Start(_activateMfaUrl);
                }
                else
                {
                    IsLoggedIn = false;
                    await Logout();
                }
            }
        }

        public async Task AttemptLoginAsync()
        {
            try
            {
                // Already licensed means nothing to do. To switch user, call Logout first, since
                // it clears IsLicensed.
                if (IsLicensed) return;

                // Identical to LoginAsync except for which AuthClient method supplies the login
                // details.
                LoginDetails loginDetails = await _client.AttemptLoginAsync();

                IsLoggedIn = loginDetails.IsLoggedIn;
                LicenseMessage = loginDetails.LoginMessage;
                UserDisplay = loginDetails.UserDisplay;

                await GetLicensePackageInfo();
            }
            catch (Exception ex)
            {
                await ProcessError(ex);
            }
        }

        public async Task LoginAsync()
        {
            try
            {
                if (IsLicensed) return;

                LoginDetails loginDetails = await _client.SignInAsync();

                IsLoggedIn = loginDetails.IsLoggedIn;
                LicenseMessage = loginDetails.LoginMessage;
                UserDisplay = loginDetails.UserDisplay;

                await GetLicensePackageInfo();
            }
            catch (Exception ex)
            {
                await ProcessError(ex);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed. In that case the user details and LicenseMessage keep
        /// their previous values.
        /// </summary>
        public async Task Logout(bool forceSingleSignOff = false)
        {
            try
            {
                await _client.LogoutAsync(forceSingleSignOff);

                ClearLoggedInDetails();

                // Set after clearing, so it replaces the null message that ClearLoggedInDetails
                // leaves.
                LicenseMessage = "Logged Out";
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error attempting logout");
            }
        }

        /// <summary>
        /// Pass-through used by ApiService.GetHttpClient to get the token it sends.
        /// </summary>
        internal async Task<TokenRefreshResult> GetTokenAsync()
        {
            return await _client.GetTokenAsync();
        }
        
        /// <summary>
        /// Pass-through used by ApiService.GetHttpClient to read the "amr" and "mfa_enabled"
        /// claims.
        /// </summary>
        internal List<Claim> GetClaims(string token)
        {
            return _client.GetClaims(token);
        }

        /// <summary>
        /// Resets user, firm and licence state. FirmId becomes Guid.Empty rather than null, and the
        /// optional message becomes LicenseMessage.
        /// </summary>
        private void ClearLoggedInDetails(string licenseMessage = null)
        {
            UserId = null;
            UserDisplay = null;
            Email = null;

            Firm = null;
            FirmId = new Guid();
            FirmAddress = new Address();

            IsLicensed = false;
            LicenseMessage = licenseMessage;
        }
    }
}
