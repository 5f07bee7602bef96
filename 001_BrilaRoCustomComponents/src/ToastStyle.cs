/*
 * Holds appearance settings for a toast, such as colours, padding, placement, font size and font
 * family, each with a default used when it is not set.
 */
using Xamarin.Forms;

namespace BrilaRo.CustomComponents
{
    public class ToastStyle
    {
        public string ToastBackgroundColorResourceString { get; set; } = string.Empty;
        public Color ToastBackgroundColor { get; set; } = Color.Black;
        public string ToastTextColorResourceString { get; set; } = string.Empty;
        public Color ToastTextColor { get; set; } = Color.White;
        public string ToastPageBackgroundColorResourceString { get; set; } = string.Empty;
        public Color ToastPageBackgroundColor { get; set; } = Color.Transparent;
        /// <summary>
        /// Thickness takes left, top, right, bottom, so the default is 12 units at each side, none
        /// on top and 56 at the bottom.
        /// </summary>
        public Thickness ToastPadding { get; set; } = new Thickness(12, 0, 12, 56);
        public LayoutOptions ToastVerticalOptions { get; set; } = LayoutOptions.End;
        public LayoutOptions ToastHorizontalOptions { get; set; } = LayoutOptions.Center;
        public double ToastFontSize { get; set; } = 12;
        public string FontFamilyResourceString { get; set; } = string.Empty;
    }
}
