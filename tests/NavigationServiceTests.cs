using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BrilaRo.Services;
using BrilaRo.Utilities;
using BrilaRo.ViewModels;
using BrilaRo.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class NavigationServiceTests
    {
        /// <summary>
        /// Empty view models whose only job is to give each registration its own type.
        /// </summary>
        private class FirstViewModel : BasePageViewModel { }
        private class SecondViewModel : BasePageViewModel { }
        private class TabsViewModel : BasePageViewModel { }
        private class DialogViewModel : BasePageViewModel { }

        /// <summary>
        /// Title and icon are set so the tabbed root test can see them copied onto the tab that
        /// wraps the page.
        /// </summary>
        private class FirstPage : ContentPage, IBaseContentPage
        {
            public FirstPage()
            {
                Title = "First";
                IconImageSource = "first.png";
            }

            /// <summary>
            /// The view model is the binding context, so tests can check which instance reached the
            /// page.
            /// </summary>
            public BasePageViewModel ViewModel { get => (BasePageViewModel)BindingContext; set => BindingContext = value; }
        }

        private class SecondPage : ContentPage, IBaseContentPage
        {
            public BasePageViewModel ViewModel { get => (BasePageViewModel)BindingContext; set => BindingContext = value; }
        }

        /// <summary>
        /// Its ViewModel property comes from BaseTabbedPage and is read by the tabbed root test.
        /// </summary>
        private class TabsPage : BaseTabbedPage { }

        /// <summary>
        /// A popup page, shown through PushPopupAsync instead of a navigation stack.
        /// </summary>
        private class DialogPopup : PopupPage, IBaseContentPage
        {
            public BasePageViewModel ViewModel { get => (BasePageViewModel)BindingContext; set => BindingContext = value; }
        }

        private readonly NavigationService _navigationService = new NavigationService();

        public NavigationServiceTests()
        {
            // Each pairing tells the service which page to build for a view model type.
            PagesIoCContainer.Register<FirstViewModel, FirstPage>();
            PagesIoCContainer.Register<SecondViewModel, SecondPage>();
            PagesIoCContainer.Register<TabsViewModel, TabsPage>();
            PagesIoCContainer.Register<DialogViewModel, DialogPopup>();
        }

        private static NavigationPage StartWithNavigationRoot()
        {
            // The root starts with one plain page, so after one push the stack holds two.
            var root = new NavigationPage(new ContentPage());
            TestPlatform.Start(root);
            return root;
        }

        [Fact]
        public async Task PushLandsOnTheStackOnScreenAndSkipsDuplicates()
        {
            NavigationPage root = StartWithNavigationRoot();
            var viewModel = new FirstViewModel();

            // The push answers true and puts the new page on top with the given view model bound.
            Assert.True(await _navigationService.PushAsync(viewModel));
            Assert.IsType<FirstPage>(root.CurrentPage);
            Assert.Same(viewModel, ((FirstPage)root.CurrentPage).ViewModel);
            // Another FirstViewModel while a FirstPage is on top answers false, and the stack
            // stays at two.
            Assert.False(await _navigationService.PushAsync(new FirstViewModel()));
            Assert.Equal(2, root.Navigation.NavigationStack.Count);

            // Two modal NavigationPages open: the push lands in the top one, on screen.
            await _navigationService.PushModalAsync(new SecondViewModel());
            await _navigationService.PushModalAsync(new FirstViewModel());
            // Wrapped modals are NavigationPages, so the top modal is read as one and its root
            // checked.
            var topModal = (NavigationPage)root.Navigation.ModalStack.Last();
            Assert.IsType<FirstPage>(topModal.RootPage);
            // The plain push goes into the top modal, not the root and not the first modal, whose
            // stack stays at one page.
            Assert.True(await _navigationService.PushAsync(new SecondViewModel()));
            Assert.IsType<SecondPage>(topModal.CurrentPage);
            Assert.Single(((NavigationPage)root.Navigation.ModalStack[0]).Navigation.NavigationStack);

            // Unwrapped, the page itself is the modal.
            await _navigationService.PushModalAsync(new SecondViewModel(), wrapInNavigation: false);
            // With wrapInNavigation false, the top of the modal stack is the SecondPage itself.
            Assert.IsType<SecondPage>(root.Navigation.ModalStack.Last());
        }

        [Fact]
        public async Task PushWithATabbedRootLandsInTheSelectedTab()
        {
            var firstTab = new NavigationPage(new ContentPage());
            var secondTab = new NavigationPage(new ContentPage());
            var tabs = new TabbedPage { Children = { firstTab, secondTab } };
            TestPlatform.Start(tabs);
            // The second tab is selected after start, so the push must follow the current
            // selection.
            tabs.CurrentPage = secondTab;

            Assert.True(await _navigationService.PushAsync(new FirstViewModel()));

            Assert.IsType<FirstPage>(secondTab.CurrentPage);
            // The unselected tab keeps only its root page.
            Assert.Single(firstTab.Navigation.NavigationStack);
        }

        [Fact]
        public async Task ReplaceTopPageLeavesTheNewPageOnTopAndTheOldOneGone()
        {
            NavigationPage root = StartWithNavigationRoot();
            await _navigationService.PushAsync(new FirstViewModel());

            // The stack was root plus FirstPage; replacing swaps FirstPage for SecondPage, so the
            // count stays at two.
            Assert.True(await _navigationService.ReplaceTopPageAsync(new SecondViewModel()));

            Assert.Equal(2, root.Navigation.NavigationStack.Count);
            Assert.IsType<SecondPage>(root.CurrentPage);
        }

        [Fact]
        public async Task PopsReturnWhatTheyPopped()
        {
            // Before any pop has run, a pop on an empty stack pops nothing.
            typeof(NavigationService).GetField("_lastPopAsyncTask", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The main page here is a plain ContentPage, and the pop must answer null.
            TestPlatform.Start();
            Assert.Null(await _navigationService.PopAsync());

            NavigationPage root = StartWithNavigationRoot();
            await _navigationService.PushAsync(new FirstViewModel());
            await _navigationService.PushAsync(new SecondViewModel());

            // A pop answers the page it removed: the SecondPage goes and the FirstPage is on top
            // again.
            Assert.IsType<SecondPage>(await _navigationService.PopAsync());
            Assert.IsType<FirstPage>(root.CurrentPage);

            await _navigationService.PushModalAsync(new SecondViewModel(), wrapInNavigation: false);
            // A modal pop likewise answers the modal page it removed and leaves the modal stack
            // empty.
            Assert.IsType<SecondPage>(await _navigationService.PopModalAsync());
            Assert.Empty(root.Navigation.ModalStack);

            // Pop to root leaves only the plain root page.
            await _navigationService.PopToRootAsync();
            Assert.Single(root.Navigation.NavigationStack);
        }

        [Fact]
        public async Task PopToFirstPageOfTypePopsBackToTheTopPageOfThatViewModel()
        {
            NavigationPage root = StartWithNavigationRoot();
            var firstViewModel = new FirstViewModel();
            await _navigationService.PushAsync(firstViewModel);
            await _navigationService.PushAsync(new SecondViewModel());

            // No page of TabsViewModel is on the stack: the call answers null and pops nothing,
            // leaving all three pages.
            Assert.Null(await _navigationService.PopToFirstPageOfTypeAsync<TabsViewModel>());
            Assert.Equal(3, root.Navigation.NavigationStack.Count);

            // The stack is root, FirstPage, SecondPage; popping back to the FirstPage removes only
            // the SecondPage, leaving two.
            Page page = await _navigationService.PopToFirstPageOfTypeAsync<FirstViewModel>();

            // The page answered is the very page pushed for firstViewModel, and it is now on top.
            Assert.Same(firstViewModel, ((FirstPage)page).ViewModel);
            Assert.Same(page, root.CurrentPage);
            Assert.Equal(2, root.Navigation.NavigationStack.Count);
        }

        [Fact]
        public async Task ReplaceRootSetsTheMainPageWrappedOrNot()
        {
            TestPlatform.Start();
            var viewModel = new FirstViewModel();

            // Wrapped by default: MainPage becomes a NavigationPage whose root page carries the
            // view model.
            await _navigationService.ReplaceRootAsync(viewModel);
            var root = (NavigationPage)Application.Current.MainPage;
            Assert.Same(viewModel, ((FirstPage)root.RootPage).ViewModel);

            await _navigationService.ReplaceRootAsync(new SecondViewModel(), wrapInNavigation: false);
            Assert.IsType<SecondPage>(Application.Current.MainPage);
        }

        [Fact]
        public async Task ReplaceRootWithTabbedPageFillsTheTabsAndSelectsTheFirst()
        {
            TestPlatform.Start();
            var tabsViewModel = new TabsViewModel();

            // The bool in each pair asks for that tab's page to be wrapped in a NavigationPage:
            // the first is wrapped, the second is not.
            await _navigationService.ReplaceRootWithTabbedPageAsync(tabsViewModel,
                new (BasePageViewModel, bool)[] { (new FirstViewModel(), true), (new SecondViewModel(), false) });

            var tabs = (TabsPage)Application.Current.MainPage;
            Assert.Same(tabsViewModel, tabs.ViewModel);
            var firstTab = (NavigationPage)tabs.Children[0];
            Assert.IsType<FirstPage>(firstTab.RootPage);
            // The wrapping tab takes the title and icon that FirstPage set on itself.
            Assert.Equal("First", firstTab.Title);
            Assert.Equal("first.png", ((FileImageSource)firstTab.IconImageSource).File);
            Assert.IsType<SecondPage>(tabs.Children[1]);
            // The first tab ends up selected.
            Assert.Same(firstTab, tabs.CurrentPage);

            // A view model whose registered page is not a tabbed page, here FirstPage, must throw
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _navigationService.ReplaceRootWithTabbedPageAsync(
                new FirstViewModel(), new (BasePageViewModel, bool)[] { (new SecondViewModel(), false) }));
        }

        [Fact]
        public async Task PopupShowsOnceAndCloses()
        {
            TestPlatform.Start();
            var viewModel = new DialogViewModel();

            // The second push of a DialogViewModel adds nothing: the one popup on the stack holds
            // the first view model.
            await _navigationService.PushPopupAsync(viewModel);
            await _navigationService.PushPopupAsync(new DialogViewModel());

            Assert.Same(viewModel, ((DialogPopup)Assert.Single(PopupNavigation.Instance.PopupStack)).ViewModel);

            // Popping the popup empties the popup stack.
            await _navigationService.PopPopupAsync();
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }
    }
}
