// Stand-in for Rg.Plugins.Popup's PopupPage (the package is not served here): a page that
// PopupNavigation shows above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Whether a tap outside the popup's content closes it.
        /// </summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}
