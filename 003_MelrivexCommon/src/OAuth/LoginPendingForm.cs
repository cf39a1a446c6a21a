/*
 * Runs a browser-based OAuth login. Loading the form starts a local listener on the redirect URI,
 * opens the authorization URL in the default browser and awaits one redirect request. It answers
 * that request with a short page, stops the listener, then either throws on an "error" query value
 * or stores "oauth_verifier" in Code and closes with DialogResult.OK. Closing the form early stops
 * the listener, which ends the pending wait.
 */
using Serilog;
using System;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Threading.Tasks;

namespace Melrivex.Common.OAuth
{
    public partial class LoginPendingForm : Form
    {

        private readonly string _url;
        private readonly string _redirectUri;
        private HttpListener _listener;

        public string Code;

        public LoginPendingForm(string url, string redirectUri)
        {
            _url = url;
            _redirectUri = redirectUri;

            InitializeComponent();
        }

        private async void LoginPending_Load(object sender, EventArgs e)
        {
            try
            {
                // A HandledException from an "error" reply is logged here, and the form stays
                // open.
                await GetAuthCodeDefaultBrowserProcess(_url, _redirectUri);
            }
            catch (HttpListenerException)
            {
                //This happens if the user closes the form. Just ignore.
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error getting auth codes from browser.");
            }
        }

        private async Task GetAuthCodeDefaultBrowserProcess(string url, string redirectUri)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(redirectUri);
            _listener.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            // Listening starts before the browser opens, so an early redirect still finds the
            // listener.
            _listener.Start();

            Process.Start(url);
            Activate();

            // Only the first request is taken; it is assumed to be the redirect.
            var ctx = await _listener.GetContextAsync();
            var resp = ctx.Response;

            var msg = string.Format(@"<html><head></head><body style=""font-family: sans-serif; padding: 40px; text-align: center"">You can now close this tab and return to Melrivex.</body></html>");

            var msgBytes = Encoding.UTF8.GetBytes(msg);
            resp.ContentLength64 = msgBytes.Length;

            using (var stream = resp.OutputStream)
            {
                await stream.WriteAsync(msgBytes, 0, msgBytes.Length);
            }

            // Stopped only after the page is written, so the browser still receives it.
            _listener.Stop();

            if (ctx.Request.QueryString.Get("error") != null)
            {
                throw new HandledException("OAuth authorization error: " + ctx.Request.QueryString.Get("error") + ".");
            }

            // Null if the redirect carried no "oauth_verifier".
            Code = ctx.Request.QueryString.Get("oauth_verifier");

            DialogResult = DialogResult.OK;
            Close();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LoginPendingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Also runs after the successful Close, when the listener is already stopped.
            if(_listener.IsListening)
                _listener.Stop();
        }
    }
}
