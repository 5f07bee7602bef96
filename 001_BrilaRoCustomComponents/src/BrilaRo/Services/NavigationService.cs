/*
 * Lets view models drive page changes. Each call resolves a page for the view model's type from
 * PagesIoCContainer, attaches the view model when the page implements IBaseContentPage, and runs
 * the push, pop or root swap through TaskHelpers on the main thread. The private Navigation
 * property picks which INavigation to act on: the selected tab first, then a modal NavigationPage,
 * then the main page. Static task fields track the last push and pop, so calls that arrive while
 * one is still running are dropped or handed the running pop's result. Same-type checks stop a
 * page type from being pushed twice in a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using BrilaRo.Utilities;
using BrilaRo.Utilities.Helpers;
using BrilaRo.ViewModels;
using BrilaRo.Views;
using Rg.Plugins.Popup.Services;

namespace BrilaRo.Services
{
    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Resolved again on every read, so two reads can return different INavigation objects if
        /// MainPage or the modal stack changed in between.
        /// </summary>
        private INavigation Navigation
        {
            get
            {
                // A TabbedPage main page takes priority over everything else: navigation happens
                // inside the selected tab, and the modal stack is not looked at.
                if (Application.Current.MainPage is TabbedPage tabbedPage)
                {
                    return tabbedPage.CurrentPage.Navigation;
                }

                // A NavigationPage at the top of the modal stack takes precedence, so pushes land
                // inside the modal on screen instead of behind it.
                var navigationParent = Application.Current.MainPage.Navigation.ModalStack.LastOrDefault();

                if (navigationParent is NavigationPage navPage)
                {
                    return navPage.Navigation;
                }

                // Fallback when nothing is modal or the top modal is not a NavigationPage, for
                // example a bare page pushed with wrapInNavigation false.
                return Application.Current.MainPage.Navigation;
            }
        }

        /// <summary>
        /// Set only by PopAsync and PopModalAsync, so those two wait on each other. It is kept
        /// after it completes, so PopAsync on an empty stack returns the page from the earlier pop
        /// again instead of null.
        /// </summary>
        private static Task<Page> _lastPopAsyncTask;
        /// <summary>
        /// Shared by PushAsync and PushModalAsync, so a regular push and a modal push each see the
        /// other as pending.
        /// </summary>
        private static Task _lastPushAsyncTask;

        /// <summary>
        /// Holds the page of the push in progress and is cleared once that push's task has been
        /// awaited, so between pushes it is null.
        /// </summary>
        private Page _lastPushedPage;

        /// <summary>
        /// True when no push was ever started, or when the last one has finished, faulted or been
        /// cancelled.
        /// </summary>
        private bool IsLastPushAsyncCompleted()
        {
            return _lastPushAsyncTask == null || _lastPushAsyncTask.IsCompleted;
        }

        /// <summary>
        /// Compares runtime types rather than references, so a second request for the same page
        /// type matches even when it gets a different page object.
        /// </summary>
        private bool IsMatchingLastPushedAsyncPage(Page currentPage)
        {
            return _lastPushedPage != null && _lastPushedPage.GetType().Equals(currentPage.GetType());
        }

        /// <summary>
        /// Returns true only after the page is on the stack, and false when the call is rejected.
        /// The page is resolved from the container before either check, so a rejected call still
        /// obtains a page.
        /// </summary>
        public async Task<bool> PushAsync(BasePageViewModel viewModel, bool animated = true)
        {
            return await TaskHelpers.FuncOnMainThreadAsync<bool>(async() => 
            {
                var page = PagesIoCContainer.GetPage(viewModel.GetType());
                var navigationStack = Navigation.NavigationStack;

                // Avoid double push if the last page is of the same type
                if (navigationStack.Any() && navigationStack.Last().GetType().Equals(page.GetType()))
                {
                    // page of the same type is already on the top of the stack
                    return false;
                }

                // Only a pending push of the same page type blocks here. For example, pushing B
                // while A's push is still animating goes ahead, unlike PushModalAsync.
                if (!IsLastPushAsyncCompleted() && IsMatchingLastPushedAsyncPage(page))
                {
                    // push already in progress
                    return false;
                }

                if (page is IBaseContentPage baseView)
                {
                    // Attached before the push starts, so the view model is already set when
                    // navigation begins.
                    baseView.ViewModel = viewModel;
                }

                _lastPushedPage = page;

                // Stored before awaiting, so any call that reaches the checks while this push is
                // still running sees it as pending.
                _lastPushAsyncTask = Navigation.PushAsync(page, animated);

                await _lastPushAsyncTask;

                _lastPushedPage = null;

                return true;
            });
        }

        /// <summary>
        /// Returns silently when the top modal, or the root of the NavigationPage wrapping it,
        /// already has the requested type, or when any push is still running. With wrapInNavigation
        /// true, the page gets its own NavigationPage, and the Navigation property then routes
        /// later pushes into it while this modal is on top.
        /// </summary>
        public async Task PushModalAsync(BasePageViewModel viewModel, bool animated = true, bool wrapInNavigation = true)
        {
            await TaskHelpers.OnMainThreadAsync(async() => 
            {
                var page = PagesIoCContainer.GetPage(viewModel.GetType());
                var modalStack = Navigation.ModalStack;

                // Avoid double push if the last modal page, or the page it wraps, is of the same type
                var lastModalPage = (modalStack.LastOrDefault() as NavigationPage)?.RootPage ?? modalStack.LastOrDefault();
                if (lastModalPage != null && lastModalPage.GetType().Equals(page.GetType()))
                {
                    // model page of the same type is already on the top of the stack
                    return;
                }

                // Any pending push blocks here, whatever its page type.
                if (!IsLastPushAsyncCompleted())
                {
                    // push already in progress
                    return;
                }

                if (page is IBaseContentPage baseView)
                {
                    baseView.ViewModel = viewModel;
                }

                _lastPushedPage = page;

                _lastPushAsyncTask = Navigation.PushModalAsync(wrapInNavigation ? new NavigationPage(page) : page, animated);

                await _lastPushAsyncTask;

                _lastPushedPage = null;
            });
        }

        /// <summary>
        /// Allows one popup at a time: if any popup is showing, the call returns before a page is
        /// resolved. Popups go through the PopupNavigation singleton, outside the Navigation
        /// property and the push tracking fields.
        /// </summary>
        public async Task PushPopupAsync(BasePageViewModel viewModel, bool animated = true)
        {
            await TaskHelpers.OnMainThreadAsync(async () =>
            {
                // Avoid double push if the popup page
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    // popup page is already in the stack
                    return;
                }

                var page = PagesIoCContainer.GetPopupPage(viewModel.GetType());

                if (page is IBaseContentPage baseView)
                {
                    baseView.ViewModel = viewModel;
                }

                await PopupNavigation.Instance.PushAsync(page, animated);
            });
        }

        /// <summary>
        /// Same rule as IsLastPushAsyncCompleted, applied to the last PopAsync or PopModalAsync
        /// task.
        /// </summary>
        private bool IsLastPopAsyncTaskCompleted()
        {
            return _lastPopAsyncTask == null || _lastPopAsyncTask.IsCompleted;
        }

        public async Task<Page> PopAsync(bool animated = true)
        {
            return await TaskHelpers.FuncOnMainThreadAsync<Page>(async () =>
            {
                // While a pop is running, callers get that same pop's result instead of popping a
                // second page. With an empty stack and no pop run yet, nothing is popped.
                if (!IsLastPopAsyncTaskCompleted() || !Navigation.NavigationStack.Any())
                {
                    return _lastPopAsyncTask == null ? null : await _lastPopAsyncTask;
                }
                
                // Recorded before awaiting so that calls made during the animation join this pop
                // instead of starting another.
                _lastPopAsyncTask = Navigation.PopAsync(animated);
                
                return await _lastPopAsyncTask;
            });
        }

        /// <summary>
        /// Has no empty-stack check. While any pop is running it returns that pop's page, even when
        /// that pop was a regular PopAsync. Otherwise it always calls PopModalAsync on whichever
        /// INavigation the Navigation property picks.
        /// </summary>
        public async Task<Page> PopModalAsync(bool animated = true)
        {
            return await TaskHelpers.FuncOnMainThreadAsync<Page>(async() => 
            {
                if (!IsLastPopAsyncTaskCompleted())
                {
                    return await _lastPopAsyncTask;
                }
                
                _lastPopAsyncTask = Navigation.PopModalAsync(animated);

                return await _lastPopAsyncTask;
            });
        }

        /// <summary>
        /// Does nothing while a PopAsync or PopModalAsync is running, or when the stack is empty.
        /// Its own task is not stored in _lastPopAsyncTask, so later pops do not wait for it.
        /// </summary>
        public async Task PopToRootAsync(bool animated = true)
        {
            await TaskHelpers.OnMainThreadAsync(async() => 
            {
                if (!IsLastPopAsyncTaskCompleted() || !Navigation.NavigationStack.Any())
                {
                    return;
                }
                
                await Navigation.PopToRootAsync(animated);
            });
        }

        /// <summary>
        /// Pops the top popup without any in-progress or empty-stack check of its own.
        /// </summary>
        public async Task PopPopupAsync(bool animated = true)
        {
            await TaskHelpers.OnMainThreadAsync(async() =>
            {
                await PopupNavigation.Instance.PopAsync(animated);
            });
        }

        /// <summary>
        /// Pops pages one at a time until the newest page whose view model is a T is on top, then
        /// returns that page. For example, with the stack [A, B(T), C, D] it pops D, then C, and
        /// returns B. If the top page already matches, nothing is popped.
        /// </summary>
        public async Task<Page> PopToFirstPageOfTypeAsync<T>(bool animated = true) where T : BasePageViewModel
        {
            return await TaskHelpers.FuncOnMainThreadAsync<Page>(async () =>
            {
                var navigationStack = Navigation.NavigationStack;
                var previousPage = navigationStack.LastOrDefault(p => (p as IBaseContentPage)?.ViewModel is T);

                // When no page with a view model of type T is on the stack, the stack is left
                // alone and null is returned.
                while (previousPage != null && Navigation.NavigationStack.Last() != previousPage)
                {
                    // Navigation is read again on each pass, and these pops bypass
                    // _lastPopAsyncTask, so PopAsync calls made in the meantime are not held back
                    // by them.
                    await Navigation.PopAsync(animated);
                }

                return previousPage;
            });
        }

        /// <summary>
        /// Replaces Application.Current.MainPage outright, dropping the current navigation stack.
        /// No push or pop guards apply here.
        /// </summary>
        public async Task ReplaceRootAsync(BasePageViewModel viewModel, bool wrapInNavigation = true)
        {
            await TaskHelpers.OnMainThreadAsync(() =>
            {
                var page = PagesIoCContainer.GetPage(viewModel.GetType());

                if (page is IBaseContentPage baseView)
                {
                    baseView.ViewModel = viewModel;
                }

                Application.Current.MainPage = wrapInNavigation ? new NavigationPage(page) : page;
            });
        }

        /// <summary>
        /// Reads the top page before pushing, then removes it once the push succeeds, so the new
        /// page takes the old one's place. If PushAsync rejects the push, the old page stays and
        /// false is returned.
        /// </summary>
        public async Task<bool> ReplaceTopPageAsync(BasePageViewModel viewModel)
        {
            var currentTopPage = Navigation.NavigationStack.LastOrDefault();
            var pushSuccessful = await PushAsync(viewModel);

            if (pushSuccessful && currentTopPage != null)
            {
                await TaskHelpers.OnMainThreadAsync(() =>
                {
                    // Done only after the push has finished, so the new page is already on the
                    // stack when the old one leaves.
                    Navigation.RemovePage(currentTopPage);
                });
            }

            return pushSuccessful;
        }

        /// <summary>
        /// The root view model's page must be a BaseTabbedPage. Each child is resolved, given its
        /// view model, optionally wrapped in a NavigationPage and added in enumeration order, and
        /// then the first tab is selected. children must not be empty, because the first tab is
        /// selected by index. Once MainPage is this TabbedPage, the Navigation property routes
        /// later pushes into the selected tab.
        /// </summary>
        public async Task ReplaceRootWithTabbedPageAsync(BasePageViewModel rootViewModel, 
            IEnumerable<(BasePageViewModel viewModel, bool useNavigationPage)> children)
        {
            await TaskHelpers.OnMainThreadAsync(() =>
            {
                // load root
                var rootPageView = PagesIoCContainer.GetPage(rootViewModel.GetType());

                if (rootPageView is BaseTabbedPage rootTabbedPage)
                {
                    rootTabbedPage.ViewModel = rootViewModel;

                    // load tabbed children
                    children.ForEach(tab =>
                    {
                        // load child
                        var childPage = PagesIoCContainer.GetPage(tab.viewModel.GetType());

                        if (childPage is IBaseContentPage childBaseContentPage)
                        {
                            childBaseContentPage.ViewModel = tab.viewModel;   
                        }

                        rootTabbedPage.Children.Add(tab.useNavigationPage ? 
                            new NavigationPage(childPage) 
                            { 
                                // NavigationPage does not inherit these properties from its child
                                Title = childPage.Title,
                                IconImageSource = childPage.IconImageSource,
                            } :
                            childPage);
                    });

                    // select the first tab
                    rootTabbedPage.CurrentPage = rootTabbedPage.Children[0];
                    
                    // Assigned only after the tabs and the selection are in place.
                    Application.Current.MainPage = rootTabbedPage;
                }
                else
                {
                    // A root page that is not tabbed is an error rather than a fallback, and
                    // MainPage is left unchanged.
                    throw new InvalidOperationException($"Page {rootPageView.GetType()} is not BaseTabbedPage page, "
                        + $"make sure that your page extends from BaseTabbedPage.");
                }
            });
        }
    }
}
