namespace BrilaRo.ViewModels
{
    /// <summary>
    /// Base of every view model that NavigationService shows; its type selects the page.
    /// </summary>
    public abstract class BasePageViewModel
    {
    }
}
