/*
 * Tabbed page exposing its BindingContext as a BasePageViewModel.
 */
using Xamarin.Forms;
using BrilaRo.ViewModels;

namespace BrilaRo.Views
{
    public class BaseTabbedPage : TabbedPage
    {
        /// <summary>
        /// Also the page's BindingContext.
        /// </summary>
        public BasePageViewModel ViewModel
        {
            // A null context gives null; any other type throws InvalidCastException.
            get { return (BasePageViewModel)BindingContext; }
            set { BindingContext = value; }
        }
    }
}
