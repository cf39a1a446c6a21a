/*
 * Holds two classes. OAuthKeyService keeps the OAuth tokens for one of the two MYOB API types in a
 * SecureStorage file named by that type. It loads the tokens on construction and writes them back
 * on every assignment. OAuthLogin obtains an authorization value in one of three ways: an embedded
 * WebBrowser form that it reads after closing (MYOB), an external CefAuth process reached over a
 * WCF named pipe (Xero and QuickBooks), or a LoginPendingForm that waits on the default browser.
 * Marker strings chosen per API in its constructor decide which text is cut out of the page or
 * returned by the pipe.
 */
using System;
using Melrivex.Common.DTOs;
using Melrivex.Common.Exceptions;
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Contracts;
using System.Threading;
using Melrivex.Common.Cloud;
using System.ServiceModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using System.Drawing;
using System.ComponentModel;
using Keen.Core;

namespace Melrivex.Common.OAuth
{
    public class OAuthKeyService : IOAuthKeyService
    {
        private OAuthTokens _OAuthResponse;
        public OAuthTokens OAuthResponse
        {
            get { return _OAuthResponse; }
            // Every assignment is persisted. The constructor's own assignment also passes through
            // here, so the value just read is written straight back to storage.
            set
            {
                _OAuthResponse = value;
                Storage.SaveToFile(value);
            }
        }
        private SecureStorage<OAuthTokens> Storage { get; set; }

        /// <summary>
        /// Each MYOB API type gets its own token file, so the two logins never overwrite each
        /// other. Any other API type is rejected.
        /// </summary>
        public OAuthKeyService(APIType api)
        {
            switch (api)
            {
                case APIType.MYOBAccountRightLive:
                    Storage = new SecureStorage<OAuthTokens>("Tokens.json");
                    break;
                case APIType.MYOBEssentials:
                    Storage = new SecureStorage<OAuthTokens>("Tokens.json.Essentials");
                    break;
                default:
                    throw new ArgumentException("Can only use OAuthKeyService for MYOB or Essentials API");
            }
            // Loading runs through the property setter rather than the field, which triggers the
            // write described above.
            OAuthResponse = Storage.ReadFromFile();
        }

        public bool HasToken => OAuthResponse != null;

        /// <summary>
        /// Only the stored file is removed. OAuthResponse keeps its value, so HasToken on this
        /// instance does not change.
        /// </summary>
        public void DeleteToken()
        {
            Storage.DeleteFile();
        }
    }

    public class OAuthLogin
    {

        /// <summary>
        /// The single start and end markers serve MYOB and Xero. The arrays below serve QuickBooks,
        /// and GetAuthCodeCef fills them from the single markers when they are unset.
        /// </summary>
        private string StartString { get; set; }
        private string EndString { get; set; }
        private string[] StartStrings { get; set; }
        private string[] EndStrings { get; set; }

        /// <summary>
        /// LogOutURL is set only for the MYOB types, and UseCefSharp only for Xero and QuickBooks.
        /// The dispatcher is captured when the embedded browser form is built.
        /// </summary>
        string LogOutURL;
        bool UseCefSharp;
        Dispatcher dispatcher;

        /// <summary>
        /// Any API type outside the four cases throws, so every instance has its markers
        /// configured.
        /// </summary>
        public OAuthLogin(APIType apiType)
        {
            switch (apiType)
            {
                case APIType.MYOBAccountRightLive:
                    StartString = "code=";
                    EndString = "<";
                    LogOutURL = "https://secure.myob.com/oauth2/Account/LogOff";
                    break;
                case APIType.Xero:
                    UseCefSharp = true;
                    StartString = "oauth_verifier=";
                    EndString = "&";
                    break;
                case APIType.MYOBEssentials:
                    StartString = "code=";
                    EndString = "<";
                    LogOutURL = "https://secure.myob.com/oauth2/Account/LogOff";
                    break;
                case APIType.QuickbooksOnline:
                    UseCefSharp = true;
                    // QuickBooks asks for two values, and each one is read between the start and
                    // end markers at the same index.
                    StartStrings = new[] { "oauth_verifier=", "realmId=" };
                    EndStrings = new[] { "&", "&" };
                    break;
                default:
                    throw new Exception("This API does not have a supported authentication method");
            }
        }

        /// <summary>
        /// The Cef path returns the first value, or null when the pipe call gives null. The ?[0]
        /// guards only against null, so an empty array would throw.
        /// </summary>
        public string GetAuthCode(string url)
        {
            if(UseCefSharp)
            {
                return GetAuthCodeCef(url)?[0];
            }
            else
            {
                return GetAuthCodeIE7(url);
            }
        }

        /// <summary>
        /// Always goes through the external process, whatever UseCefSharp says, and returns every
        /// requested value in marker order.
        /// </summary>
        public string[] GetValues(string url)
        {
            return GetAuthCodeCef(url);
        }

        /// <summary>
        /// Shows a modal dialog and returns its Code only when the dialog closes with OK. Any other
        /// result gives null.
        /// </summary>
        public string GetAuthCodeDefaultBrowser(string url, string redirectUri)
        {
            var loginFormPendingForm = new LoginPendingForm(url, redirectUri) { FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent };
            return loginFormPendingForm.ShowDialog() == DialogResult.OK ? loginFormPendingForm.Code : null;
        }

        /// <summary>
        /// Launches the CefAuth executable, waits until it answers on the named pipe, then asks it
        /// for the values found between the configured markers.
        /// </summary>
        private string[] GetAuthCodeCef(string url)
        {
            var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // CefAuth is looked for in a sibling folder of the application folder: the parent
            // folder plus CefAuth\Melrivex.CefAuth.exe.
            var pathBuilder = Directory.GetParent(appPath).FullName.Split('\\').ToList<string>();
            pathBuilder.Add("CefAuth");
            pathBuilder.Add("Melrivex.CefAuth.exe");
            // The path is joined with backslashes, so it assumes a Windows path layout.
            appPath = string.Join("\\", pathBuilder);

            try
            {
                Process.Start(appPath);
            }
            catch (Win32Exception e)
            {
                // The message is lowercased before matching, so a missing executable is reported
                // as an incomplete installation. Other Win32 errors are rethrown unchanged.
                if (e.Message.ToLower().Contains("find the file"))
                {
                    throw new HandledException(
                        "Incorrect Installation. There are missing components from the Melrivex installation which indicate that the Melrivex Update installer was used instead of the full installer. Please install the full version of Melrivex by downloading the setup file from www.setup-downloads.example/install");
                }

                throw;
            }


            // WCF client over a named-pipe binding to the local endpoint that the CefAuth process
            // is expected to host.
            var pipeFactory = new ChannelFactory<IAuthLogin>(
                new NetNamedPipeBinding(),
                new EndpointAddress("net.pipe://localhost/RepAuthCodePipe"));

            var pipeProxy = pipeFactory.CreateChannel();
            ((IContextChannel)pipeProxy).OperationTimeout = TimeSpan.FromMinutes(4);
            var cefIsLive = false;

            // Up to 30 attempts, each preceded by a 500 ms sleep, give the process about 15
            // seconds to start answering. A ping that throws counts as not ready yet.
            for (var i = 1; i <= 30; i++)
            {
              
               System.Threading.Thread.Sleep(500);
                try
                {
                    if (pipeProxy.Ping())
                    {
                        cefIsLive = true;
                        break;
                    }
                }
                catch
                {
                }
            }
            // When no ping succeeded, the call ends here before any values are requested.
            if (!cefIsLive) throw new Exception("Failed to open web browser");

            try
            {


                // Wraps the single markers as one-element arrays. Because the fields are assigned,
                // later calls reuse these arrays.
                if (StartStrings == null)
                {
                    StartStrings = new[] { StartString };
                }
                if (EndStrings == null)
                {
                    EndStrings = new[] { EndString };
                }

                // Passes the licensing service's email along with the markers, and returns
                // whatever array the process sends back.
                return pipeProxy.GetValues(url, StartStrings, EndStrings, Cloud.Licensing.Service.Email);
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                // Errors from closing the factory are ignored so they cannot replace the result or
                // the exception already in flight.
                try
                {
                    pipeFactory.Close();
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds an 800 by 600 form hosting a WebBrowser and shows it modally. Once the form
        /// closes, it extracts the value from the final page text. Any exception along the way
        /// returns null.
        /// </summary>
        private string GetAuthCodeIE7(string url)
        {
            try
            {
                var frm = new Form { Size = new Size(800, 600) };
                // Captured so the title-changed handler can close the form through this thread's
                // dispatcher.
                dispatcher = Dispatcher.CurrentDispatcher;
                var wb = new WebBrowser();
                frm.Controls.Add(wb);
                wb.Dock = DockStyle.Fill;
                wb.DocumentTitleChanged += WebBDocumentTitleChanged;
                // For MYOB this first loads the logout page. It then pumps window messages for two
                // seconds before the login page is requested.
                if (LogOutURL != null)
                {
                    wb.Navigate(LogOutURL);
                    var logOutWait = Stopwatch.StartNew();
                    while (logOutWait.ElapsedMilliseconds < 2000)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                }
                wb.Navigate(url);
                // Blocks until the form closes, either from the title-changed handler or from the
                // user closing it, and then the page text is read.
                frm.ShowDialog();
                var doc = wb.DocumentText;
                return ExtractSubstring(doc);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs on every title change and closes the form once the page text contains the start
        /// marker, which ends the ShowDialog call above.
        /// </summary>
        private void WebBDocumentTitleChanged(object sender, EventArgs e)
        {
            var b = (WebBrowser)sender;
            var frm = (Form)b.Parent;
            if (b.DocumentText.Contains(StartString))
            {
                dispatcher.Invoke((MethodInvoker)(() => frm.Close()));
            }
        }
        /// <summary>
        /// The markers go into the regex unescaped, which matches them literally only because
        /// characters such as "=" and "&lt;" have no special meaning. "." does not cross line
        /// breaks, so the value must sit on one line: "…code=abc123&lt;…" yields "abc123".
        /// </summary>
        private string ExtractSubstring(string input)
        {
            // The pattern is lazy, so it captures up to the first end marker; when nothing
            // matches, group 1 is an empty string, not null.
            Match m = Regex.Match(input, StartString + "(.*?)" + EndString);
            return m.Groups[1].Value;
        }
    }
}
