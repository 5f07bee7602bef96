using Plugin.Settings;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrilaRo.Utilities.DependencyServices;

namespace BrilaRo.CustomComponents.WebApp.Internal
{
    /// <summary>
    /// Cookies need to be decoded when going from javascript to string,
    ///     and encoded back when going from string to webview javascript.
    /// A considerable amount of failure cases make decoding/encoding cookies a bad feature,
    ///     since active web portals save quite a lot cookies...
    /// </summary>
    internal class CookieManager
    {
        /// <summary>
        /// A single settings key, so every WebAppContentView reads and writes the same saved cookie
        /// string across launches.
        /// </summary>
        private static readonly string _cookiesKey = "cookies_key";

        private WebAppContentView _webAppContentView;

        internal bool HasCookies
        {
            get
            {
                return !StoredCookies.Equals("");
            }
        }

        internal static string StoredCookies
        {
            get
            {
                return CrossSettings.Current.GetValueOrDefault<string>(_cookiesKey, string.Empty);
            }
            set
            {
                CrossSettings.Current.AddOrUpdateValue(_cookiesKey, value);
            }
        }

        internal CookieManager(WebAppContentView webAppContentView)
        {
            _webAppContentView = webAppContentView;
        }

        internal async Task LoadCookiesAsync(string forUrl)
        {
            // A failed evaluation also returns "", which reads as no cookies loaded yet.
            string currentWebViewCookies = await _webAppContentView.EvaluateJavaScriptAsync("document.cookie");
            if (!ShouldLoadCookies(currentWebViewCookies, forUrl))
            {
                return;
            }

            // Allow 5 trials for setting new cookies:
            for (int try_counter = 0; try_counter < 5; try_counter++)
            {
                // Trial I simultaneously set cookies and verify:
                foreach (string cookie in StoredCookies.Split(';'))
                {
                    // Backslashes are escaped before quotes; the reverse order would double the
                    // quote escapes. " b=2" keeps its leading space after splitting "a=1; b=2".
                    string escapedCookie = cookie.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    // document.cookie takes one cookie per assignment, so each part is set
                    // separately.
                    await _webAppContentView.EvaluateJavaScriptAsync($"document.cookie=\"{escapedCookie}\"");
                }
                currentWebViewCookies = await _webAppContentView.EvaluateJavaScriptAsync("document.cookie");

                // Trial I is verified:
                if (!string.IsNullOrEmpty(currentWebViewCookies))
                {
                    return;
                }
                // Up to 5 tries, 500 ms apart. Stops once any cookie reads back, not when all are
                // present.
                await Task.Delay(500);
            }
        }

        internal async Task<bool> HandleCookiesAsync(string forUrl)
        {
            bool handledCookiesSuccessfully = false;
            // Make sure current form web action/frame/etc. is completed like that (scheduled right after form loads)
            if (_webAppContentView.IsUnderLaunchBaseUrl(forUrl))
            {
                // Lets the page settle for 500 ms, then saves only if it is still on forUrl.
                await Task.Delay(500);
                if ((await _webAppContentView.EvaluateJavaScriptAsync("document.location.href")).Equals(forUrl))
                {
                    string currentWebViewCookies = await _webAppContentView.EvaluateJavaScriptAsync("document.cookie");
                    if (currentWebViewCookies != "")
                    {
                        handledCookiesSuccessfully = StoreCookies(currentWebViewCookies, forUrl);
                    }
                }
            }
            return handledCookiesSuccessfully;
        }

        internal void RemoveStoredCookies()
        {
            StoredCookies = "";
            // Requires an IClearCookies implementation to be registered.
            DependencyService.Get<IClearCookies>().Clear();
        }

        // Only when cookies were never loaded and there are stored cookies previously saved it is OK to load cookies:
        private bool ShouldLoadCookies(string currentWebViewCookies, string forUrl)
        {
            bool cookiesWereLoaded = !string.IsNullOrEmpty(currentWebViewCookies);
            bool hasStoredCookies = !string.IsNullOrEmpty(StoredCookies);

            return forUrl.Equals(_webAppContentView.LaunchUrl)
                && !cookiesWereLoaded
                && hasStoredCookies;
        }

        private bool StoreCookies(string currentWebViewCookies, string forUrl)
        {
            bool cookiesPresent = !string.IsNullOrEmpty(currentWebViewCookies);
            // True only when the saved string actually changes, so CookiesSaved fires only on
            // changes.
            bool shouldUpdateCookies = currentWebViewCookies != StoredCookies;

            if (cookiesPresent && shouldUpdateCookies)
            {
                StoredCookies = currentWebViewCookies;
                return true;
            }

            return false;
        }
    }
}
