/*
 * Contract for navigation driven by view models: pushing and popping on the page stack, as modals
 * or as popups, and replacing the root or the top page, including with a tabbed root.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrilaRo.ViewModels;

namespace BrilaRo.Services
{
    public interface INavigationService
    {
        Task<bool> PushAsync(BasePageViewModel viewModel, bool animated = true);

        Task PushModalAsync(BasePageViewModel viewModel, bool animated = true, bool wrapInNavigation = true);

        Task PushPopupAsync(BasePageViewModel viewModel, bool animated = true);

        Task<Page> PopAsync(bool animated = true);

        Task<Page> PopModalAsync(bool animated = true);

        Task PopToRootAsync(bool animated = true);

        Task PopPopupAsync(bool animated = true);

        Task<Page> PopToFirstPageOfTypeAsync<T>(bool animated = true) where T : BasePageViewModel;

        Task ReplaceRootAsync(BasePageViewModel viewModel, bool wrapInNavigation = true);

        Task<bool> ReplaceTopPageAsync(BasePageViewModel viewModel);

        /// <summary>
        /// Each child tuple says whether that tab's page is wrapped in a NavigationPage.
        /// </summary>
        Task ReplaceRootWithTabbedPageAsync(BasePageViewModel rootViewModel,
            IEnumerable<(BasePageViewModel viewModel, bool useNavigationPage)> children);
    }
}
