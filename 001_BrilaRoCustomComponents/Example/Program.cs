using System;
using System.Threading.Tasks;
using BrilaRo.CustomComponents;
using BrilaRo.CustomComponents.WebApp;
using BrilaRo.CustomComponents.WebApp.Internal;
using BrilaRo.Services;
using BrilaRo.Utilities;
using BrilaRo.Utilities.DependencyServices;
using BrilaRo.ViewModels;
using BrilaRo.Views;
using FormsPlatform;
using Xamarin.Forms;

namespace Example
{
    public class WelcomeViewModel : BasePageViewModel
    {
    }

    public class WelcomePage : ContentPage, IBaseContentPage
    {
        public BasePageViewModel ViewModel { get => (BasePageViewModel)BindingContext; set => BindingContext = value; }
    }

    /// <summary>
    /// What an app's platform code registers: it empties the browser's cookie store.
    /// </summary>
    public class ClearBrowserCookies : IClearCookies
    {
        public void Clear()
        {
            WebViewBrowser.ClearCookies();
        }
    }

    public static class Program
    {
        /// <summary>
        /// The one argument is the URL that the web app launches at.
        /// </summary>
        public static async Task<int> Main(string[] args)
        {
            string launchUrl = args.Length > 0 ? args[0] : "https://portal.example/home";

            StandInPlatform.Init();
            // MainPage must be a NavigationPage, because the cast that reads CurrentPage below
            // depends on it.
            var application = new Application { MainPage = new NavigationPage(new ContentPage { Title = "Home" }) };
            // Loading hooks DescendantAdded, so a WebView that enters the tree later, as when
            // webApp becomes the page's content, gets a WebViewBrowser.
            StandInPlatform.LoadApplication(application);
            DependencyService.Register<IClearCookies, ClearBrowserCookies>();
            PagesIoCContainer.Register<WelcomeViewModel, WelcomePage>();

            INavigationService navigationService = new NavigationService();
            bool pushed = await navigationService.PushAsync(new WelcomeViewModel());
            Page topPage = ((NavigationPage)application.MainPage).CurrentPage;
            Console.WriteLine($"pushed: {pushed}, page on top: {topPage.GetType().Name} with {((IBaseContentPage)topPage).ViewModel.GetType().Name}");

            var alert = new CustomAlert("Welcome", "Open the portal?", "Later").SetConfirmButtonText("Open");
            // Not awaited yet: the task stays pending until the confirm button's click is sent.
            Task<bool> answer = alert.ShowAsync();
            alert.FindByName<Button>("ConfirmButton").SendClicked();
            Console.WriteLine($"alert answered: {await answer}");

            var webApp = new WebAppContentView();
            // TrySetResult makes a second CookiesSaved event harmless, where SetResult would
            // throw.
            var cookiesSaved = new TaskCompletionSource<bool>();
            webApp.Launching += (sender, e) => Console.WriteLine("Launching");
            webApp.Launched += (sender, e) => Console.WriteLine($"Launched: {e.Result}");
            webApp.CurrentUrlChanged += (sender, e) => Console.WriteLine($"CurrentUrlChanged: {e.NewUrl}");
            webApp.CookiesSaved += (sender, e) =>
            {
                Console.WriteLine($"CookiesSaved: {e.Url}");
                cookiesSaved.TrySetResult(true);
            };
            ((WelcomePage)topPage).Content = webApp;
            webApp.LaunchUrl = launchUrl;

            // There is no time limit: the loop ends only when CurrentUrl equals launchUrl exactly.
            while (webApp.CurrentUrl != launchUrl)
            {
                await Task.Delay(50);
            }

            // The portal sets a cookie, and the user follows a link to its start page.
            await webApp.EvaluateJavaScriptAsync("document.cookie = 'visited=yes'");
            // Resolving "/" against the launch URL keeps its scheme and host and drops the path,
            // so a URL ending in /home leads to the host's root.
            WebViewBrowser.Of(webApp.FindByName<CustomWebView>("ContentWebView")).Navigate(new Uri(new Uri(launchUrl), "/").ToString());
            // WhenAny yields whichever task finishes first, and only the event task counts as
            // saved.
            bool saved = await Task.WhenAny(cookiesSaved.Task, Task.Delay(5000)) == cookiesSaved.Task;
            Console.WriteLine($"cookies now: {await webApp.EvaluateJavaScriptAsync("document.cookie")}");

            return saved ? 0 : 1;
        }
    }
}
