using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using BrilaRo.ViewModels;

namespace BrilaRo.Utilities
{
    /// <summary>
    /// Maps each view model type to the page type that shows it; the app registers its pages once
    /// at start-up.
    /// </summary>
    public static class PagesIoCContainer
    {
        private static readonly Dictionary<Type, Type> _pageTypes = new Dictionary<Type, Type>();

        public static void Register<TViewModel, TPage>()
            where TViewModel : BasePageViewModel
            where TPage : Page, new()
        {
            _pageTypes[typeof(TViewModel)] = typeof(TPage);
        }

        /// <summary>
        /// Returns a new page of the type registered for the view model type.
        /// </summary>
        public static Page GetPage(Type viewModelType)
        {
            return (Page)Activator.CreateInstance(_pageTypes[viewModelType]);
        }

        public static PopupPage GetPopupPage(Type viewModelType)
        {
            return (PopupPage)GetPage(viewModelType);
        }
    }
}
