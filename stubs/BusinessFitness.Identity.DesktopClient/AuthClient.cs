// Stand-in for BusinessFitness.Identity.DesktopClient (the vendor's sign-in client; not served here).
// It signs nobody in: logins report IsLoggedIn = false, and no token can be had.
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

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

        // No token is ever issued, so there are no claims to read.
        public List<Claim> GetClaims(string token) => new List<Claim>();
    }
}
