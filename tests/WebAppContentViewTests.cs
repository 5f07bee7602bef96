using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using BrilaRo.CustomComponents.WebApp;
using BrilaRo.CustomComponents.WebApp.Internal;
using BrilaRo.Utilities.DependencyServices;
using FormsPlatform;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class WebAppContentViewTests
    {
        /// <summary>
        /// Home and next share one host; the cookie test also uses a host whose name only begins
        /// with this one.
        /// </summary>
        private const string _homeUrl = "https://portal.example/home";
        private const string _nextUrl = "https://portal.example/next";

        /// <summary>
        /// What an app's platform code registers: it empties the device's cookie store.
        /// </summary>
        private class ClearBrowserCookies : IClearCookies
        {
            /// <summary>
            /// Counts clears so the cookie test can tell whether turning RememberCookies off
            /// cleared the device.
            /// </summary>
            internal int Calls { get; private set; }

            public void Clear()
            {
                Calls++;
                WebViewBrowser.ClearCookies();
            }
        }

        private readonly ClearBrowserCookies _clearCookies = new ClearBrowserCookies();
        private readonly List<string> _events = new List<string>();
        private readonly ContentPage _page = new ContentPage();

        public WebAppContentViewTests()
        {
            TestPlatform.Start(_page);
            DependencyService.RegisterSingleton<IClearCookies>(_clearCookies);
            // Each test starts with no cookies on the device and none saved.
            new WebAppContentView { RememberCookies = false };
        }

        /// <summary>
        /// Places a new view in the app's page, as an app does, and records its events.
        /// </summary>
        private WebAppContentView PlaceView()
        {
            var view = new WebAppContentView();
            // Each event is logged as text with its argument so a whole sequence compares in one
            // assertion; CookiesSaved also logs whether its Source is this view.
            view.Launching += (sender, e) => _events.Add("Launching");
            view.Launched += (sender, e) => _events.Add("Launched " + e.Result);
            view.CurrentUrlChanged += (sender, e) => _events.Add("CurrentUrlChanged " + e.NewUrl);
            view.NavigatingToBlockedUrl += (sender, e) => _events.Add("NavigatingToBlockedUrl " + e.BlockedUrl);
            view.CookiesSaved += (sender, e) => _events.Add($"CookiesSaved {e.Url} {e.Source == view}");
            // Only a web view in the loaded app's page gets a browser; WebViewBrowser.Of answers
            // null for any other.
            _page.Content = view;
            return view;
        }

        private static WebViewBrowser BrowserOf(WebAppContentView view)
        {
            // The browser behind the view's inner web view, named ContentWebView; tests drive it
            // as links in the page would.
            return WebViewBrowser.Of(view.FindByName<CustomWebView>("ContentWebView"));
        }

        /// <summary>
        /// Restarts the app for the given platform, since the browser answers scripts as JSON on
        /// Android and as plain text on iOS, then waits until the launch URL is current.
        /// </summary>
        private async Task<WebAppContentView> LaunchAsync(string runtimePlatform = Device.Android)
        {
            TestPlatform.Start(_page, runtimePlatform);
            WebAppContentView view = PlaceView();
            view.LaunchUrl = _homeUrl;
            await TestPlatform.WaitUntil(() => view.CurrentUrl == _homeUrl);
            return view;
        }

        [Fact]
        public async Task LaunchRaisesItsEventsAndCurrentUrlFollowsThePage()
        {
            WebAppContentView view = await LaunchAsync();

            // A launch raises Launching, then Launched with its result, then the URL change, in
            // that order.
            Assert.Equal(new[] { "Launching", "Launched Success", "CurrentUrlChanged " + _homeUrl }, _events);

            BrowserOf(view).Navigate(_nextUrl);
            await TestPlatform.WaitUntil(() => view.CurrentUrl == _nextUrl);
            view.GoBack();
            await TestPlatform.WaitUntil(() => view.CurrentUrl == _homeUrl);
            // The first two entries belong to the launch; later navigations, forward and back,
            // must not raise Launched again.
            Assert.DoesNotContain("Launched Success", _events.GetRange(2, _events.Count - 2));

            // The two-line script must answer 3, so line breaks in a script must not break it.
            Assert.Equal("3", await view.EvaluateJavaScriptAsync("1 +" + Environment.NewLine + "2"));
            // A script error gives no result, as a device answers it.
            Assert.Null(await view.EvaluateJavaScriptAsync("throw new Error('broken')"));

            view.EnableTextSelection = true;
            // The setting is passed through to the inner web view.
            Assert.True(view.FindByName<CustomWebView>("ContentWebView").EnableTextSelection);
        }

        [Fact]
        public async Task BlockedAndOutsideUrlsFollowTheirRules()
        {
            WebAppContentView view = await LaunchAsync();
            // The blocked set holds the next page exactly; the predicate picks out the shop host.
            view.UrlsThatShouldBeBlocked = new HashSet<string> { _nextUrl };
            view.ShouldOpenUrlInExternalBrowser = url => url.StartsWith("https://shop.example", StringComparison.Ordinal);
            WebViewBrowser browser = BrowserOf(view);

            // A blocked URL raises NavigatingToBlockedUrl and the browser stays on home, so the
            // navigation was cancelled.
            browser.Navigate(_nextUrl);
            Assert.Contains("NavigatingToBlockedUrl " + _nextUrl, _events);
            Assert.Equal(_homeUrl, browser.CurrentUrl);

            // Xamarin.Essentials' Launcher has no platform here: the hand-off shows as its
            // not-implemented exception, which the view observes.
            var launcherCalls = new List<string>();
            // First-chance exceptions are reported even when the view catches them, which is how
            // the hand-off is seen.
            EventHandler<FirstChanceExceptionEventArgs> onException = (sender, e) =>
            {
                if (e.Exception is NotImplementedInReferenceAssemblyException)
                {
                    launcherCalls.Add(e.Exception.StackTrace);
                }
            };
            AppDomain.CurrentDomain.FirstChanceException += onException;
            try
            {
                browser.Navigate("https://shop.example/item");
                await TestPlatform.WaitUntil(() => launcherCalls.Count > 0);
            }
            finally
            {
                // The handler is removed in finally so it does not outlive this test, even when
                // the wait times out.
                AppDomain.CurrentDomain.FirstChanceException -= onException;
            }
            // The stack trace names the Launcher, showing the shop URL was handed to it, while the
            // browser stays on home.
            Assert.Contains("Launcher", launcherCalls[0]);
            Assert.Equal(_homeUrl, browser.CurrentUrl);

            // A URL neither blocked nor matched by the predicate loads in the web view.
            browser.Navigate("https://maps.example/place");
            Assert.Equal("https://maps.example/place", browser.CurrentUrl);
        }

        [Fact]
        public async Task CookiesAreSavedLoadedIntoAFreshViewAndCleared()
        {
            WebAppContentView view = await LaunchAsync();
            await view.EvaluateJavaScriptAsync("document.cookie = 'session=42; path=/'");
            BrowserOf(view).Navigate(_nextUrl);
            // The save is awaited through its logged event, which must name the view as its
            // source.
            await TestPlatform.WaitUntil(() => _events.Contains($"CookiesSaved {_nextUrl} True"));

            // A host whose name only begins with the portal's is outside it: its cookies are not
            // saved as the portal's.
            await view.EvaluateJavaScriptAsync("document.cookie = 'other=1'");
            BrowserOf(view).Navigate("https://portal.example.net/");
            // A fixed wait, since the check is that an event never comes.
            await Task.Delay(1000);
            Assert.DoesNotContain("CookiesSaved https://portal.example.net/ True", _events);

            // The app starts again: the device's cookies are gone, the saved ones stay.
            WebViewBrowser.ClearCookies();
            // A new view in the same page, launched at home, must put the saved cookie back into
            // the emptied store.
            WebAppContentView freshView = PlaceView();
            freshView.LaunchUrl = _homeUrl;
            await TestPlatform.WaitUntil(() => freshView.CurrentUrl == _homeUrl);
            // Exactly session=42: other=1 was set after the last save, and the device store was
            // emptied.
            Assert.Equal("session=42", await freshView.EvaluateJavaScriptAsync("document.cookie"));

            // The logout URL must empty both the browser's cookies and the saved setting, which
            // reads empty instead of the unset default.
            freshView.UrlThatShouldClearTheCookies = "https://portal.example/logout";
            BrowserOf(freshView).Navigate("https://portal.example/logout");
            Assert.Equal("", await freshView.EvaluateJavaScriptAsync("document.cookie"));
            Assert.Equal("", CrossSettings.Current.GetValueOrDefault("cookies_key", "unset"));
            // The count is taken after logout, so the next check measures only the RememberCookies
            // change.
            int clearCalls = _clearCookies.Calls;

            await freshView.EvaluateJavaScriptAsync("document.cookie = 'session=43'");
            // Turning RememberCookies off must clear the device once more, removing session=43.
            freshView.RememberCookies = false;
            Assert.Equal(clearCalls + 1, _clearCookies.Calls);
            Assert.Equal("", await freshView.EvaluateJavaScriptAsync("document.cookie"));
        }

        /// <summary>
        /// Kept out of line so no local in the test method holds the view; otherwise the JIT could
        /// keep it reachable and the weak reference alive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WeakReference PlaceAndRemoveView()
        {
            var view = PlaceView();
            // Once removed from the page, nothing may keep the view alive.
            _page.Content = null;
            return new WeakReference(view);
        }

        [Fact]
        public void ARemovedViewIsReleased()
        {
            WeakReference removedView = PlaceAndRemoveView();

            // Collect, run finalizers, then collect again, so objects released by finalizers are
            // gone as well.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            Assert.False(removedView.IsAlive);
        }

        [Fact]
        public async Task BackButtonOniOSHidesOnListedUrlsAndModalScreensAndGoesBack()
        {
            TestPlatform.Start(_page, Device.iOS);
            WebAppContentView view = PlaceView();
            // Home is listed as a page without a back button; the modal check is a script that is
            // true when href contains 'modal' after its first character.
            view.UrlsWithoutBackButtonOniOS = new HashSet<string> { _homeUrl };
            view.JSBoolExpressionIndicatingModalScreens = "document.location.href.indexOf('modal') > 0";
            var backButton = view.FindByName<ImageButton>("BackButton");
            // Hidden before any page loads.
            Assert.False(backButton.IsVisible);
            view.LaunchUrl = _homeUrl;
            await TestPlatform.WaitUntil(() => view.CurrentUrl == _homeUrl);
            Assert.False(backButton.IsVisible);

            BrowserOf(view).Navigate(_nextUrl);
            // On the next page, neither listed nor modal, the button shows.
            await TestPlatform.WaitUntil(() => backButton.IsVisible);

            BrowserOf(view).Navigate("https://portal.example/modal");
            // The modal page hides it again through the script check.
            await TestPlatform.WaitUntil(() => !backButton.IsVisible);

            ((IButtonController)backButton).SendClicked();
            // A click goes back one page, to next, where the button shows again.
            await TestPlatform.WaitUntil(() => view.CurrentUrl == _nextUrl && backButton.IsVisible);
        }
    }
}
