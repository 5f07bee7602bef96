using BrilaRo.ViewModels;

namespace BrilaRo.Views
{
    /// <summary>
    /// A page whose view model NavigationService sets; setting it also makes it the page's
    /// BindingContext.
    /// </summary>
    public interface IBaseContentPage
    {
        BasePageViewModel ViewModel { get; set; }
    }
}
