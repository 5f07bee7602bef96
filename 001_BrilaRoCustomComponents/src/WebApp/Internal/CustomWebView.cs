/*
 * A WebView subclass that adds a bindable text-selection flag and two nullable Android status
 * flags. WebAppContentView pushes its own EnableTextSelection value into this flag and exposes the
 * two status flags as read-only pass-throughs.
 */
using Xamarin.Forms;

namespace BrilaRo.CustomComponents.WebApp.Internal
{
    /// <summary>
    /// Workaround to fix text selection issues on Xamarin.Forms WebView.
    /// https://github.com/xamarin/Xamarin.Forms/issues/2115
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty EnableTextSelectionProperty =
            BindableProperty.Create(propertyName: nameof(EnableTextSelection),
                returnType: typeof(bool),
                declaringType: typeof(CustomWebView),
                defaultValue: false,
                defaultBindingMode: BindingMode.OneWay);

        public bool EnableTextSelection
        {
            get { return (bool)GetValue(EnableTextSelectionProperty); }
            set { SetValue(EnableTextSelectionProperty, value); }
        }

        /// <summary>
        /// Null until it is assigned from inside this assembly, because the setter is internal.
        /// </summary>
        public bool? UsesLegacyWebViewOnAndroid { get; internal set; }

        public bool? IsDisabledOnAndroid { get; internal set; }
    }
}
