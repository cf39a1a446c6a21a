/*
 * Usage event named "Login", recording which application component performed the login.
 */
namespace Melrivex.Common.Cloud
{
    public class LoginEvent : ReportEventBase
    {
        public string ApplicationComponent { get; set; }
        public LoginEvent(string applicationComponent) : base("Login")
        {
            ApplicationComponent = applicationComponent;
        }
    }
}
