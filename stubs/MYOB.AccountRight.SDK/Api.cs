// Stand-in for the MYOB.AccountRight.SDK package's configuration, credential and error types (the package is not served here).
using System;
using System.Collections.Generic;
using System.Linq;
using MYOB.AccountRight.SDK.Contracts;

namespace MYOB.AccountRight.SDK
{
    public interface IApiConfiguration
    {
        string ClientId { get; }
        string RedirectUrl { get; }
        string ApiBaseUrl { get; }
    }

    public class ApiConfiguration : IApiConfiguration
    {
        public string ClientId { get; }
        public string RedirectUrl { get; }
        public string ApiBaseUrl { get; }

        public ApiConfiguration(string apiBaseUrl)
        {
            ApiBaseUrl = apiBaseUrl;
        }

        // The secret and the fifth argument only matter to the cloud sign-in, which this stand-in does not do.
        public ApiConfiguration(string clientId, string clientSecret, string redirectUrl, string apiBaseUrl, bool option = false)
        {
            ClientId = clientId;
            RedirectUrl = redirectUrl;
            ApiBaseUrl = apiBaseUrl;
        }
    }

    public interface IOAuthKeyService
    {
        OAuthTokens OAuthResponse { get; set; }
    }

    public interface IWebRequestFactory
    {
    }

    public interface ICompanyFileCredentials
    {
    }

    public class CompanyFileCredentials : ICompanyFileCredentials
    {
        public string Username { get; }
        public string Password { get; }

        public CompanyFileCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }

    public class ValidationError
    {
        public string Message { get; set; }
    }

    public class ApiValidationException : Exception
    {
        public List<ValidationError> Errors { get; }

        public ApiValidationException(params string[] messages) : base(string.Join(". ", messages))
        {
            Errors = messages.Select(m => new ValidationError { Message = m }).ToList();
        }
    }
}
