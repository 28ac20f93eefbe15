namespace SolneTra.Hmrc.Api.ViewModels
{
    using System;
    using System.Windows.Navigation;
    using System.Web;
    using System.Linq;
    using Caliburn.Micro;
    using Microsoft.Win32;
    using System.IO;
    using System.Diagnostics;
    using System.Security;
    using SolneTra.Domain.Helpers;
    using SolneTra.Domain.Interfaces;

    internal class AuthorisationViewModel : Screen
    {
        private readonly string redirectUri;
        private readonly ILogger logger;

        /// <summary>
        /// Runs once per process, before the first dialog creates its browser control, so the
        /// emulation setting is in place when that control first renders.
        /// </summary>
        static AuthorisationViewModel()
        {
            // This is to address the fact that the WPF WebBrowser control is rendered
            // by Internet Explorer v7 by default, which doesn't implement everything
            // required for CORS authorisation. So we'll instruct the control emulate
            // at least IE 10 using the key below... *phew*

            try
            {
                // The emulation value is keyed by the bare executable file name, not the full
                // path.
                var appName = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION"))
                {
                    // GetValue returns null when no entry exists yet, so the comparison fails and
                    // the value gets written.
                    dynamic value = key.GetValue(appName);
                    if (value != 10001u)
                        key.SetValue(appName, unchecked((uint)10001), RegistryValueKind.DWord);
                }
            } 
            catch { /* silently ignore unhandled exceptions */ }
        }

        public string WebAddress { get; }
        public string AccessCode { get; private set; }

        public AuthorisationViewModel(string apiUriToUse, string redirectUri, string scope, SecureString clientId, ILogger logger)
        {
            this.DisplayName = "Sign into your HMRC portal...";
            this.redirectUri = redirectUri;
            this.logger = logger;

            // apiUriToUse is joined by plain concatenation, so it must end with a slash.
            var uriBuilder = new UriBuilder(apiUriToUse + "oauth/authorize");
            var queryStringValues = HttpUtility.ParseQueryString(uriBuilder.Query);
            
            queryStringValues["scope"] = scope;
            queryStringValues["response_type"] = "code";
            queryStringValues["redirect_uri"] = redirectUri;
            // The wrapper is disposed straight away, so the plain client id is kept only in the
            // query collection.
            using (var clientIdWrapper = new SecureStringWrapper(clientId))
                queryStringValues["client_id"] = clientIdWrapper.ToString();

            // The collection's ToString URL-encodes every value, including the redirect URI.
            uriBuilder.Query = queryStringValues.ToString();
            WebAddress = uriBuilder.ToString();
        }

        /// <summary>
        /// When the browser navigates we use the uri in the e.Uri to parse for the code returned from the oauth 2
        /// login screen. Hopefully login is success, case in which we will get a '?code=blah blah' in the uri address.
        /// Once we find it we call the dialog TryClose and pass that code back to the view model
        /// </summary>
        public void WebBrowserNavigated(NavigationEventArgs e)
        {
            if (e != null)
            {
                Uri uri = e.Uri;

                // This is a prefix match, so any address that starts with the redirect URI is
                // taken as the sign-in result.
                if (uri.AbsoluteUri.StartsWith(redirectUri))
                {
                    var uriBuilder = new UriBuilder(uri);

                    var queryStringValues = HttpUtility.ParseQueryString(uriBuilder.Query);

                    // An error parameter wins over any code, and leaves AccessCode empty rather
                    // than null.
                    if (queryStringValues.AllKeys.Contains("error"))
                    {
                        AccessCode = string.Empty;
                        TryClose(false);
                        return;
                    }

                    // This is null when the redirect carries neither a code nor an error.
                    AccessCode = queryStringValues["code"];

                    // close dialog
                    TryClose(true);
                }
            }
        }

        /// <summary>
        /// Navigating is handled as well as navigated, as the code wasnt coming back otherwise
        /// </summary>
        public void WebBrowserNavigating(NavigatingCancelEventArgs e)
        {
            // Same logic as WebBrowserNavigated, so the code is caught whichever event fires
            // first. Keep the two methods in step.
            if (e != null)
            {
                Uri uri = e.Uri;

                if (uri.AbsoluteUri.StartsWith(redirectUri))
                {
                    var uriBuilder = new UriBuilder(uri);

                    var queryStringValues = HttpUtility.ParseQueryString(uriBuilder.Query);

                    if(queryStringValues.AllKeys.Contains("error"))
                    {
                        AccessCode = string.Empty;
                        TryClose(false);
                        return;
                    }

                    AccessCode = queryStringValues["code"];

                    // close dialog
                    TryClose(true);
                }
            }
        }
    }
}
