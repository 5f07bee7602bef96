/*
 * Event argument types raised by WebAppContentView. A base type carries the source view, and
 * subclasses add the launch result, the blocked URL, the new current URL, or the URL whose cookies
 * were saved. All setters are internal, so only this assembly fills them.
 */
using System;
using Xamarin.Forms;
using BrilaRo.Utilities;

namespace BrilaRo.CustomComponents.WebApp
{
    /// <summary>
    /// Event Args sent on navigation events.
    /// </summary>
    public class WebAppNavigationEventArgs : EventArgs
    {
        public WebAppContentView Source { get; internal set; }
        = null;
    }

    public class WebAppLaunchingEventArgs : WebAppNavigationEventArgs
    {
    }

    public class WebAppLaunchedEventArgs : WebAppNavigationEventArgs
    {
        /// <summary>
        /// Success when the launch is completed by a CurrentUrl change; otherwise the result of the
        /// completed navigation.
        /// </summary>
        public WebNavigationResult Result { get; internal set; }
    }

    public class WebAppNavigatingToBlockedUrlEventArgs : WebAppNavigationEventArgs
    {
        public string BlockedUrl { get; internal set; }
    }

    public class UrlChangedEventArgs : WebAppNavigationEventArgs
    {
        public string NewUrl { get; internal set; }
    }

    public class CookiesSavedEventArgs : WebAppNavigationEventArgs
    {
        public string Url { get; internal set; }
    }
}
