// Stand-in for BusinessFitness.Identity.DesktopClient (the vendor's sign-in client; not served here).
// It signs nobody in: logins report IsLoggedIn = false, and no token can be had.
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace BusinessFitness.Identity.DesktopClient
{
    public class LoginDetails
    {
        public bool IsLoggedIn { get; set; }
        public string LoginMessage { get; set; }
        public string UserDisplay { get; set; }
    }

    public class TokenRefreshResult
    {
        public bool IsSuccess { get; set; }
        public string AccessToken { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AuthClient
    {
        private const string Unavailable = "Sign-in is not available in this build";

        public AuthClient(string authority, string clientId, string scopes, string appName, bool persistToken)
        {
        }

        public Task<LoginDetails> AttemptLoginAsync() => Task.FromResult(new LoginDetails { IsLoggedIn = false, LoginMessage = Unavailable });

        public Task<LoginDetails> SignInAsync() => AttemptLoginAsync();

        public Task LogoutAsync(bool forceSingleSignOff = false) => Task.FromResult(0);

        public Task<TokenRefreshResult> GetTokenAsync() => Task.FromResult(new TokenRefreshResult { IsSuccess = false, ErrorMessage = Unavailable });

        public void ClearStoredToken()
        {
        }

        // Reads the claims of a JWT's payload (no signature check); anything else gives no claims.
        public List<Claim> GetClaims(string token)
        {
            var claims = new List<Claim>();
            var parts = token?.Split('.');
            if (parts == null || parts.Length < 2) return claims;
            try
            {
                var b64 = parts[1].Replace('-', '+').Replace('_', '/');
                b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
                var json = Encoding.UTF8.GetString(System.Convert.FromBase64String(b64));
                var payload = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
                foreach (var kv in payload ?? new Dictionary<string, object>())
                {
                    foreach (var v in kv.Value as object[] ?? new[] { kv.Value })
                        claims.Add(new Claim(kv.Key, v is bool b ? (b ? "true" : "false") : v?.ToString() ?? ""));
                }
            }
            catch (System.FormatException)
            {
            }
            catch (System.ArgumentException)
            {
            }
            return claims;
        }
    }
}
