// Stand-in for the browser behind a device's WebView renderer: it loads the WebView's Source and
// the links it is sent to (Navigating, then, unless cancelled, Navigated), keeps the history for
// GoBack and runs scripts with Jint against a document with cookie and location.href.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Jint;
using Jint.Native;
using Jint.Native.Json;
using Jint.Runtime;
using Xamarin.Forms;

namespace FormsPlatform
{
    public class WebViewBrowser
    {
        private const string _blankUrl = "about:blank";

        private static readonly ConditionalWeakTable<WebView, WebViewBrowser> _browsers = new ConditionalWeakTable<WebView, WebViewBrowser>();

        /// <summary>
        /// The device's one cookie store, shared by every browser, in the order the cookies were
        /// first set. Also the lock for every browser's state: scripts run on more than one thread.
        /// </summary>
        private static readonly List<(string Name, string Text)> _cookies = new List<(string Name, string Text)>();

        private readonly WebView _webView;
        private readonly Engine _engine = new Engine();
        private readonly List<string> _history = new List<string>();

        private WebViewBrowser(WebView webView)
        {
            _webView = webView;
            _engine.SetValue("_getCookie", new Func<string>(GetCookie))
                .SetValue("_setCookie", new Action<string>(SetCookie))
                .SetValue("_getHref", new Func<string>(() => CurrentUrl))
                .Execute("var document = { location: {} };"
                    + "Object.defineProperty(document, 'cookie', { get: _getCookie, set: _setCookie });"
                    + "Object.defineProperty(document.location, 'href', { get: _getHref });");

            webView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                {
                    LoadSource();
                }
            };
            webView.GoBackRequested += (sender, e) => GoBack();
            webView.EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(script));
        }

        /// <summary>
        /// The page on screen, about:blank before the first.
        /// </summary>
        public string CurrentUrl
        {
            get
            {
                lock (_cookies)
                {
                    return _history.Count == 0 ? _blankUrl : _history[_history.Count - 1];
                }
            }
        }

        /// <summary>
        /// The browser of a WebView in the loaded application, or null.
        /// </summary>
        public static WebViewBrowser Of(WebView webView)
        {
            return _browsers.TryGetValue(webView, out WebViewBrowser browser) ? browser : null;
        }

        /// <summary>
        /// What the app's IClearCookies does on a device: empties the cookie store.
        /// </summary>
        public static void ClearCookies()
        {
            lock (_cookies)
            {
                _cookies.Clear();
            }
        }

        internal static void Attach(WebView webView)
        {
            if (Of(webView) == null)
            {
                var browser = new WebViewBrowser(webView);
                _browsers.Add(webView, browser);
                // A renderer loads the Source that the WebView already has when it is created.
                browser.LoadSource();
            }
        }

        /// <summary>
        /// What following a link in the page does.
        /// </summary>
        public void Navigate(string url)
        {
            Load(url, WebNavigationEvent.NewPage);
        }

        private void LoadSource()
        {
            if (_webView.Source is UrlWebViewSource source)
            {
                Navigate(source.Url);
            }
        }

        private void GoBack()
        {
            string previousUrl;
            lock (_cookies)
            {
                if (_history.Count < 2)
                {
                    return;
                }

                previousUrl = _history[_history.Count - 2];
            }

            Load(previousUrl, WebNavigationEvent.Back);
        }

        private void Load(string url, WebNavigationEvent navigationEvent)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
            _webView.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                return;
            }

            lock (_cookies)
            {
                if (navigationEvent == WebNavigationEvent.Back)
                {
                    _history.RemoveAt(_history.Count - 1);
                }
                else
                {
                    _history.Add(url);
                }

                ((IWebViewController)_webView).CanGoBack = _history.Count > 1;
            }

            _webView.SendNavigated(new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
        }

        /// <summary>
        /// Answers as a device's renderer does: Android's gives the value as JSON, iOS's the text
        /// of the value that Xamarin.Forms' wrapping script made; null for null, undefined or a
        /// script error.
        /// </summary>
        private string Evaluate(string script)
        {
            lock (_cookies)
            {
                try
                {
                    JsValue value = _engine.Evaluate(script);
                    if (value.IsNull() || value.IsUndefined())
                    {
                        return null;
                    }

                    return Device.RuntimePlatform == Device.Android
                        ? new JsonSerializer(_engine).Serialize(value).ToString()
                        : value.ToString();
                }
                catch (JavaScriptException)
                {
                    return null;
                }
            }
        }

        private static string GetCookie()
        {
            return string.Join("; ", _cookies.Select(cookie => cookie.Text));
        }

        /// <summary>
        /// One assignment sets one cookie: its name=value part replaces the cookie of that name.
        /// </summary>
        private static void SetCookie(string assignment)
        {
            string text = assignment.Split(';')[0].Trim();
            string name = text.Split('=')[0].Trim();
            int index = _cookies.FindIndex(cookie => cookie.Name == name);
            if (index < 0)
            {
                _cookies.Add((name, text));
            }
            else
            {
                _cookies[index] = (name, text);
            }
        }
    }
}
