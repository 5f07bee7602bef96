/*
 * Hosts the XAML-defined ContentWebView and runs a web portal inside it, with launch tracking, URL
 * filtering, cookie persistence and an iOS back button. Setting LaunchUrl calls Launch, which
 * records the scheme and host as LaunchBaseUrl and marks the view as launching. Each navigation
 * then goes through Handle_WebViewNavigatingAsync, which raises Launching, diverts or cancels
 * URLs, and clears or restores cookies through CookieManager. Handle_WebViewNavigatedAsync raises
 * Launched, repeats the external and blocked checks on Android, saves cookies and updates
 * CurrentUrl. After the first completed navigation, a background loop polls the page every 300 ms
 * to refresh CurrentUrl and the back button. The loop stops once the view leaves the MainPage tree
 * or MainPage is replaced.
 */
using Plugin.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrilaRo.CustomComponents.WebApp.Internal;
using BrilaRo.Utilities;
using BrilaRo.Utilities.DependencyServices;
using BrilaRo.Utilities.Extensions;
using BrilaRo.Utilities.Helpers;

namespace BrilaRo.CustomComponents.WebApp
{
    /// <summary>
    /// Webview with callbacks, and simplified cookie saving/handling for web portals.
    /// </summary>
    public partial class WebAppContentView : ContentView
    {
        /// <summary>
        /// Serves as the default for LaunchUrl and CurrentUrl and as the single default entry of
        /// UrlsThatShouldBeBlocked.
        /// </summary>
        private const string _aboutBlankUrl = "about:blank";
        /// <summary>
        /// Evaluates to true when the page has a button whose ng-click contains one of four handler
        /// names. UpdateBackButtonVisibilityAsync compares the evaluated result with the string
        /// "true". The expression relies on a `$` selector function existing on the page.
        /// </summary>
        private const string _JSBoolExpressionIndicatingModalScreensOnAngular = "$('button[ng-click*=\\'vm.GoBack()\\']').length > 0 || $('button[ng-click*=\\'vm.cancel()\\']').length > 0 || $('button[ng-click*=\\'vm.close()\\']').length > 0 || $('button[ng-click*=\\'vm.CloseModal()\\']').length > 0";

        /// <summary>
        /// Only a change of value runs OnLaunchUrlPropertyChanged, so the default about:blank never
        /// triggers a launch by itself.
        /// </summary>
        public static readonly BindableProperty LaunchUrlProperty =
            BindableProperty.Create(
                nameof(LaunchUrl),
                typeof(string),
                typeof(WebAppContentView),
                _aboutBlankUrl,
                BindingMode.OneWay,
                null,
                OnLaunchUrlPropertyChanged);

        private static void OnLaunchUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.ChangeBindableProperty(oldValue, newValue, (WebAppContentView webView, string oldUrl, string newUrl) =>
            {
                // Launch builds a System.Uri from the value, so a relative or null URL throws at
                // this point instead of loading.
                webView.Launch(newUrl);
            });
        }

        /// <summary>
        /// URL to Launch WebApp.
        /// </summary>
        public string LaunchUrl
        {
            get { return (string)GetValue(LaunchUrlProperty); }
            set { SetValue(LaunchUrlProperty, value); }
        }

        /// <summary>
        /// OneWayToSource pushes the view's current URL out to the bound source. The setter is
        /// internal, so only this view writes it, either from navigation or from polling.
        /// </summary>
        public static readonly BindableProperty CurrentUrlProperty
            = BindableProperty.Create(propertyName: nameof(CurrentUrl),
                returnType: typeof(string),
                declaringType: typeof(WebAppContentView),
                defaultValue: _aboutBlankUrl,
                defaultBindingMode: BindingMode.OneWayToSource,
                propertyChanged: OnCurrentUrlPropertyChanged);

        private static void OnCurrentUrlPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.ChangeBindableProperty(oldValue, newValue, (WebAppContentView webView, string oldUrl, string newUrl) =>
            {
                webView.CurrentUrlChanged?.Invoke(webView, new UrlChangedEventArgs
                {
                    Source = webView,
                    NewUrl = newUrl
                });
                // Whichever of this branch or Handle_WebViewNavigatedAsync sees _isLaunching first
                // clears it, so Launched is raised once per launch. The navigated handler clears
                // the flag before it assigns CurrentUrl, so this branch is reached when polling
                // reports LaunchUrl first, and it always reports Success.
                if (webView._isLaunching && newUrl.Equals(webView.LaunchUrl))
                {
                    webView._isLaunching = false;
                    webView.Launched?.Invoke(webView, new WebAppLaunchedEventArgs
                    {
                        Source = webView,
                        Result = WebNavigationResult.Success
                    });
                }
            });
        }

        /// <summary>
        /// Url of current Webview webpage.
        /// </summary>
        public string CurrentUrl
        {
            get { return (string)GetValue(CurrentUrlProperty); }
            internal set { SetValue(CurrentUrlProperty, value); }
        }

        public static readonly BindableProperty EnableTextSelectionProperty =
            BindableProperty.Create(
                nameof(EnableTextSelection),
                typeof(bool),
                typeof(WebAppContentView),
                false,
                BindingMode.OneWay,
                null,
                OnEnableTextSelectionPropertyChanged);

        private static void OnEnableTextSelectionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.ChangeBindableProperty(oldValue, newValue, (WebAppContentView webView, bool oldFlag, bool newFlag) =>
            {
                // Forwards the flag to the inner CustomWebView, which holds the property its
                // renderer can read.
                webView.ContentWebView.EnableTextSelection = newFlag;
            });
        }

        /// <summary>
        /// Enables or disables text selections.
        /// </summary>
        public bool EnableTextSelection
        {
            get { return (bool)GetValue(EnableTextSelectionProperty); }
            set { SetValue(EnableTextSelectionProperty, value); }
        }

        /// <summary>
        /// Defaults to true. Switching it to false empties the stored cookies and calls the
        /// platform IClearCookies service at once, not at the next navigation.
        /// </summary>
        public static readonly BindableProperty RememberCookiesProperty =
            BindableProperty.Create(
                nameof(RememberCookies),
                typeof(bool),
                typeof(WebAppContentView),
                true,
                BindingMode.OneWay,
                null,
                OnRememberCookiesPropertyChanged);

        private static void OnRememberCookiesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            bindable.ChangeBindableProperty(oldValue, newValue, (WebAppContentView webView, bool oldFlag, bool newFlag) =>
            {
                if (!newFlag)
                {
                    webView._cookieManager.RemoveStoredCookies();
                }
            });
        }

        /// <summary>
        /// Determines if any cookies should be remembered, and if yes (true) -> Forwards the cookies on each app navigation.
        /// </summary>
        public bool RememberCookies
        {
            get { return (bool)GetValue(RememberCookiesProperty); }
            set { SetValue(RememberCookiesProperty, value); }
        }

        /// <summary>
        /// The navigation handlers read the plain auto-property below, not this bindable property.
        /// Its null default never equals a navigated URL, so by default no navigation clears
        /// cookies.
        /// </summary>
        public static readonly BindableProperty UrlThatShouldClearTheCookiesProperty =
            BindableProperty.Create(
                nameof(UrlThatShouldClearTheCookies),
                typeof(string),
                typeof(WebAppContentView),
                null,
                BindingMode.OneWay);

        /// <remarks>
        /// Implemented as a regular public property because of poor performance when binded from XAML.
        /// </remarks>
        public string UrlThatShouldClearTheCookies { get; set; }
        = null;

        /// <summary>
        /// The view compares exact strings against CurrentUrl and checks the set for null first, so
        /// leaving it unset shows the back button on every non-modal page.
        /// </summary>
        public static readonly BindableProperty UrlsWithoutBackButtonOniOSProperty =
            BindableProperty.Create(
                nameof(UrlsWithoutBackButtonOniOS),
                typeof(ISet<string>),
                typeof(WebAppContentView),
                null,
                BindingMode.OneWay);

        /// <remarks>
        /// Not critical to use a bindable property here.
        /// Set in XAML for better readability.
        /// </remarks>
        public ISet<string> UrlsWithoutBackButtonOniOS
        {
            get { return (ISet<string>)GetValue(UrlsWithoutBackButtonOniOSProperty); }
            set { SetValue(UrlsWithoutBackButtonOniOSProperty, value); }
        }

        /// <summary>
        /// The defaultValueCreator gives each view its own ImageSource, loaded from the file named
        /// "back_button".
        /// </summary>
        public static readonly BindableProperty BackButtonOniOSImageSourceProperty =
            BindableProperty.Create(
                nameof(BackButtonOniOSImageSource),
                typeof(ImageSource),
                typeof(WebAppContentView),
                null,
                BindingMode.OneWay,
                defaultValueCreator: bindable => ImageSource.FromFile("back_button"));

        /// <summary>
        /// The <see cref="ImageSource"/> used for rendering Back Button on iOS.
        /// </summary>
        public ImageSource BackButtonOniOSImageSource
        {
            get { return (ImageSource)GetValue(BackButtonOniOSImageSourceProperty); }
            set { SetValue(BackButtonOniOSImageSourceProperty, value); }
        }

        /// <summary>
        /// The defaultValueCreator gives each view its own set containing about:blank, so
        /// navigations to about:blank are cancelled unless the set is replaced. Matching is exact,
        /// using the set's own comparer.
        /// </summary>
        public static readonly BindableProperty UrlsThatShouldBeBlockedProperty =
            BindableProperty.Create(
                nameof(UrlsThatShouldBeBlocked),
                typeof(ISet<string>),
                typeof(WebAppContentView),
                null,
                BindingMode.OneWay,
                defaultValueCreator: bindable => new HashSet<string>{_aboutBlankUrl});

        /// <summary>
        /// List of urls that should be blocked (navigation interrupted).
        /// </summary>
        public ISet<string> UrlsThatShouldBeBlocked
        {
            get { return (ISet<string>)GetValue(UrlsThatShouldBeBlockedProperty); }
            set { SetValue(UrlsThatShouldBeBlockedProperty, value); }
        }

        /// <summary>
        /// Override this for pages that do not use these Angular handlers. The expression must
        /// evaluate to a JavaScript boolean whose string result is "true" for the back button to be
        /// hidden.
        /// </summary>
        public static readonly BindableProperty JSBoolExpressionIndicatingModalScreensProperty =
           BindableProperty.Create(
               nameof(JSBoolExpressionIndicatingModalScreens),
               typeof(string),
               typeof(WebAppContentView),
               _JSBoolExpressionIndicatingModalScreensOnAngular,
               BindingMode.OneWay);

        public string JSBoolExpressionIndicatingModalScreens
        {
            get { return (string)GetValue(JSBoolExpressionIndicatingModalScreensProperty); }
            set { SetValue(JSBoolExpressionIndicatingModalScreensProperty, value); }
        }

        /// <remarks>
        /// Implemented as a regular public property/delegate because of poor performance when binded from XAML.
        /// </remarks>
        public delegate bool ShouldOpenUrlInExternalBrowserCallback(string url);

        /// <summary>
        /// Return true to send a URL to the system browser. When no callback is set, every URL
        /// outside LaunchBaseUrl other than blob: URLs is ignored by both navigation handlers. For
        /// one off-base navigation the callback can run twice: once in ShouldIgnoreExternalUrl and
        /// once in DidOpenInExternalBrowser.
        /// </summary>
        public ShouldOpenUrlInExternalBrowserCallback ShouldOpenUrlInExternalBrowser { get; set; }
        = null;

        public bool? UsesLegacyWebViewOnAndroid => ContentWebView.UsesLegacyWebViewOnAndroid;

        public bool? IsDisabledOnAndroid => ContentWebView.IsDisabledOnAndroid;

        internal string LaunchBaseUrl { get; private set; }
        = null;

        public event EventHandler<WebAppLaunchingEventArgs> Launching;

        public event EventHandler<WebAppLaunchedEventArgs> Launched;

        public event EventHandler<WebAppNavigatingToBlockedUrlEventArgs> NavigatingToBlockedUrl;

        public event EventHandler<UrlChangedEventArgs> CurrentUrlChanged;

        public event EventHandler<CookiesSavedEventArgs> CookiesSaved;

        private CookieManager _cookieManager;
        /// <summary>
        /// Created once, on the first completed navigation. The field stays set after the loop
        /// ends, so polling starts at most once per instance.
        /// </summary>
        private Task _DOMCheckerTask;

        /// <summary>
        /// Set when the view is removed from MainPage's tree or MainPage is about to change. It
        /// stops the polling loop and makes UpdateBackButtonVisibilityAsync return early.
        /// </summary>
        private bool _isBeingDestroyed;
        /// <summary>
        /// True from Launch until the next completed navigation, or until polling reports LaunchUrl
        /// as CurrentUrl.
        /// </summary>
        private bool _isLaunching;

        /// <summary>
        /// Guards CheckDOM so a poll that is still awaiting JavaScript is not overlapped by the
        /// next one queued on the main thread.
        /// </summary>
        private bool _isDOMCheckInProgress;

        public WebAppContentView()
        {
            InitializeComponent();

            // CookieManager keeps this view so it can run JavaScript and compare URLs against
            // LaunchUrl and LaunchBaseUrl.
            _cookieManager = new CookieManager(this);
        }

        public void GoBack()
        {
            ContentWebView.GoBack();
        }

        /// <summary>
        /// Replaces only the platform's Environment.NewLine sequence with spaces. Any exception
        /// from the web view is caught, and the method returns an empty string in that case.
        /// </summary>
        public async Task<string> EvaluateJavaScriptAsync(string js)
        {
            string result = "";
            try
            {
                result = await ContentWebView.EvaluateJavaScriptAsync(js.Replace(Environment.NewLine, " "));
            }
            catch (Exception)
            {
            }

            return result;
        }

        private void BackButtonClicked(object sender, EventArgs e)
        {
            GoBack();
        }

        /// <summary>
        /// Every decision that sets e.Cancel happens before the only await, which is cookie loading
        /// at the end. This keeps cancellation synchronous, as the event requires.
        /// </summary>
        private async void Handle_WebViewNavigatingAsync(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
            // An ignored URL returns without cancelling. The navigation goes ahead with no events
            // and no cookie handling.
            if (ShouldIgnoreExternalUrl(url))
            {
                return;
            }

            if (_isLaunching && e.Url.Equals(LaunchUrl))
            {
                // Launching is raised even when the launch URL is then diverted or blocked by the
                // checks below.
                Launching?.Invoke(this, new WebAppLaunchingEventArgs { Source = this });
            }

            if (DidOpenInExternalBrowser(url))
            {
                e.Cancel = true;
                return;
            }

            if (UrlsThatShouldBeBlocked.Contains(url))
            {
                e.Cancel = true;
                NavigatingToBlockedUrl?.Invoke(this, new WebAppNavigatingToBlockedUrlEventArgs { Source = this, BlockedUrl = url });
                return;
            }

            // This check comes before the RememberCookies check, so the matching URL clears
            // cookies even when RememberCookies is false.
            if (url.Equals(UrlThatShouldClearTheCookies))
            {
                _cookieManager.RemoveStoredCookies();
            }
            else if (RememberCookies)
            {
                // CookieManager only writes cookies when this URL is LaunchUrl, the page has no
                // cookies yet and stored cookies exist. It retries up to five times, 500 ms apart,
                // until document.cookie reads back non-empty.
                await _cookieManager.LoadCookiesAsync(url);
            }
        }

        private async void Handle_WebViewNavigatedAsync(object sender, WebNavigatedEventArgs e)
        {
            string url = e.Url;
            if (ShouldIgnoreExternalUrl(url))
            {
                return;
            }

            // The first completed navigation after Launch ends the launch whatever its URL, and
            // its result is passed on even if it is a failure.
            if (_isLaunching)
            {
                _isLaunching = false;
                Launched?.Invoke(this, new WebAppLaunchedEventArgs
                {
                    Source = this,
                    Result = e.Result
                });
            }

            // On Android these checks run again after the page has loaded. A matching page is left
            // with GoBack instead of being cancelled.
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                if (DidOpenInExternalBrowser(url))
                {
                    ContentWebView.GoBack();
                    return;
                }

                if (UrlsThatShouldBeBlocked.Contains(url))
                {
                    NavigatingToBlockedUrl?.Invoke(this, new WebAppNavigatingToBlockedUrlEventArgs { Source = this, BlockedUrl = url });
                    ContentWebView.GoBack();
                    return;
                }
            }

            if (url.Equals(UrlThatShouldClearTheCookies))
            {
                _cookieManager.RemoveStoredCookies();
            }
            else if (RememberCookies)
            {
                // HandleCookiesAsync waits 500 ms and only saves when the URL is under
                // LaunchBaseUrl. The page must still be at that URL, and its cookies must be
                // non-empty and different from those stored. It returns true only when it actually
                // saved something.
                if (await _cookieManager.HandleCookiesAsync(e.Url))
                {
                    CookiesSaved?.Invoke(this, new CookiesSavedEventArgs
                    {
                        Source = this,
                        Url = e.Url
                    });
                }
            }

            // Only the first call creates the polling task; later calls do nothing.
            ConfigureDOMChecker();

            // When the value changes, this runs OnCurrentUrlPropertyChanged, which raises
            // CurrentUrlChanged.
            CurrentUrl = url;

            await TaskHelpers.OnMainThreadAsync(async () =>
            {
                await UpdateBackButtonVisibilityAsync();
            });
        }

        /// <summary>
        /// The loop runs on the thread pool and only schedules work on the main thread through
        /// CheckDOM. It re-checks _isBeingDestroyed after each 300 ms wait so that no poll is
        /// queued once teardown has begun.
        /// </summary>
        private void ConfigureDOMChecker()
        {
            if (_DOMCheckerTask is null)
            {
                _DOMCheckerTask = Task.Run(async () =>
                {
                    while (!_isBeingDestroyed)
                    {
                        await Task.Delay(300);
                        if (!_isBeingDestroyed)
                        {
                            CheckDOM();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// This runs on every parent change. The subscription waits on the main thread until
        /// MainPage exists, and the returned task is not awaited. Unsubscribing before subscribing
        /// keeps at most one subscription for each handler across repeated calls.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            TaskHelpers.OnMainThreadAsync(async () =>
            {
                await TaskHelpers.WaitWhile(() => Application.Current.MainPage is null);

                Application.Current.MainPage.DescendantRemoved -= OnDescendantRemoved;
                Application.Current.MainPage.DescendantRemoved += OnDescendantRemoved;
            }).Forget();

            Application.Current.PropertyChanging -= OnPropertyChanging;
            Application.Current.PropertyChanging += OnPropertyChanging;
        }

        private void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // PropertyChanging fires before MainPage is replaced. IsDescendentOfMainPage therefore
            // still checks the outgoing page's tree, and polling stops only when this view
            // belonged to that page.
            if (e.PropertyName.Equals(nameof(Application.MainPage)) && IsDescendentOfMainPage())
            {
                _isBeingDestroyed = true;
                Application.Current.PropertyChanging -= OnPropertyChanging;
            }
        }

        private bool IsDescendentOfMainPage()
        {
            // Walks up the Parent chain to the root and compares each ancestor with MainPage by
            // reference.
            for (var parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent == Application.Current.MainPage)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDescendantRemoved(object sender, ElementEventArgs e)
        {
            // Removing this view from MainPage's tree stops the polling loop and releases its
            // handlers; OnParentSet subscribes them again if the view is added back.
            if (e.Element.Equals(this))
            {
                _isBeingDestroyed = true;
                Application.Current.MainPage.DescendantRemoved -= OnDescendantRemoved;
                Application.Current.PropertyChanging -= OnPropertyChanging;
            }
        }

        private void Launch(string url)
        {
            Uri uri = new Uri(url);
            LaunchBaseUrl = uri.Scheme + "://" + uri.Host;

            _isLaunching = true;

            LoadUrl(url);
        }

        private void LoadUrl(string url)
        {
            // Assigning Source starts the navigation, which flows into
            // Handle_WebViewNavigatingAsync.
            ContentWebView.Source = url;
        }

        private async Task UpdateCurrentUrlAsync()
        {
            string url = await EvaluateJavaScriptAsync("document.location.href");
            // An empty result leaves CurrentUrl unchanged, including when the evaluation threw.
            if (url != "")
            {
                CurrentUrl = url;
            }
        }

        /// <summary>
        /// The method changes the button only on iOS. A modal match hides the button; otherwise it
        /// hides only when CurrentUrl is listed in UrlsWithoutBackButtonOniOS.
        /// </summary>
        private async Task UpdateBackButtonVisibilityAsync()
        {
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                if (_isBeingDestroyed)
                {
                    return;
                }

                if (await EvaluateJavaScriptAsync(JSBoolExpressionIndicatingModalScreens) == "true")
                {
                    BackButton.IsVisible = false;
                }
                else
                {
                    bool shouldHideBackButton = UrlsWithoutBackButtonOniOS != null && UrlsWithoutBackButtonOniOS.Contains(CurrentUrl);
                    BackButton.IsVisible = !shouldHideBackButton;
                }
            }
        }

        private bool ShouldIgnoreExternalUrl(string url)
        {
            // Blob URLs are never ignored, even when they fall outside LaunchBaseUrl.
            if (!IsUnderLaunchBaseUrl(url)
                && !url.StartsWith("blob:", StringComparison.CurrentCulture))
            {
                if (!ShouldOpenUrlInExternalBrowser?.Invoke(url) ?? true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the URL's scheme and host are those of LaunchBaseUrl, so a host whose name
        /// only begins with the launch host is outside it.
        /// </summary>
        internal bool IsUnderLaunchBaseUrl(string url)
        {
            // Uri.TryCreate fails for relative or null strings, so these return false. A host that
            // only starts with the launch host, such as "a.com.b.org", also gives false.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme + "://" + uri.Host).Equals(LaunchBaseUrl);
        }

        private bool DidOpenInExternalBrowser(string url)
        {
            // The method returns true as soon as the callback approves the URL. The browser launch
            // is queued on the main thread without being awaited, and the URL is still reported as
            // handled when Launcher.CanOpenAsync returns false.
            if (ShouldOpenUrlInExternalBrowser?.Invoke(url) ?? false)
            {
                TaskHelpers.OnMainThreadAsync(async () =>
                {
                    if (await Launcher.CanOpenAsync(url))
                    {
                        await Launcher.OpenAsync(url);
                    }
                }).Forget();

                return true;
            }
            return false;
        }

        private void CheckDOM()
        {
            // The work runs on the main thread because it reads and updates view properties. The
            // in-progress flag is cleared only after both awaits finish.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!_isDOMCheckInProgress)
                {
                    _isDOMCheckInProgress = true;
                    await UpdateCurrentUrlAsync();
                    await UpdateBackButtonVisibilityAsync();
                    _isDOMCheckInProgress = false;
                }
            });
        }
    }
}
