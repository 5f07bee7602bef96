// Stand-in for Rg.Plugins.Popup's PopupNavigation (the package is not served here): keeps the
// stack of open popups, the top one last.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The animate argument is ignored and the page only joins the stack; the library's
    /// PopupNavigation also puts it on screen.
    /// </summary>
    public class PopupNavigation
    {
        private readonly List<PopupPage> _popupStack = new List<PopupPage>();

        private PopupNavigation()
        {
            PopupStack = _popupStack.AsReadOnly();
        }

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public ReadOnlyCollection<PopupPage> PopupStack { get; }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            _popupStack.Add(page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (_popupStack.Count == 0)
            {
                throw new InvalidOperationException("No page in PopupStack");
            }

            return RemovePageAsync(_popupStack[_popupStack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Remove(page))
            {
                throw new InvalidOperationException("The page is not in PopupStack");
            }

            return Task.CompletedTask;
        }
    }
}
