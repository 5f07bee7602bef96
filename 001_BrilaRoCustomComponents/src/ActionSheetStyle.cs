/*
 * Holds the appearance settings for an action sheet: font families, font sizes, colors, heights,
 * padding, title alignment and cancel button text. It has only settable auto-properties, with
 * defaults taken from the private constants, and no logic of its own.
 */
namespace BrilaRo.CustomComponents
{
    public class ActionSheetStyle
    {

        /// <summary>
        /// This one value is the default for both TitleHeight and CancelButtonHeight, so changing
        /// it moves both.
        /// </summary>
        private const double _defaultTitleHeight = 48;
        private const double _defaultCornerRadius = 12;
        private const int _defaultFontSize = 14;
        /// <summary>
        /// Thickness is a struct, so it is static readonly rather than const; its values are left
        /// 8, top 0, right 8, bottom 0.
        /// </summary>
        private static readonly Xamarin.Forms.Thickness _defaultMenuItemsPadding = new Xamarin.Forms.Thickness(8, 0, 8, 0);
        private const string _defaultCancelButtonText = "Cancel";

        /// <summary>
        /// The font family and color resource string properties have no initializer, so they start
        /// as null.
        /// </summary>
        public string TitleFontFamily { get; set; }
        public string CancelButtonFontFamily { get; set; }
        public string MenuItemsFontFamily { get; set; }

        public string TitleTextColorResourceString { get; set; }
        public string CancelButtonTextColorResourceString { get; set; }
        public string SeparatorColorResourceString { get; set; }
        public string MenuBackgroundColorResourceString { get; set; }
        public string MenuItemsTextColorResourceString { get; set; }
        /// <summary>
        /// With no initializer, this starts at TextAlignment.Start, the enum's zero value.
        /// </summary>
        public Xamarin.Forms.TextAlignment MenuItemsHorizontalTextAlignement { get; set; }

        public int TitleFontSize { get; set; } = _defaultFontSize;
        public int CancelButtonFontSize { get; set; } = _defaultFontSize;
        public int MenuItemsFontSize { get; set; } = _defaultFontSize;
        public double CornerRadius { get; set; } = _defaultCornerRadius;
        public double TitleHeight { get; set; } = _defaultTitleHeight;
        public double CancelButtonHeight { get; set; } = _defaultTitleHeight;
        public Xamarin.Forms.Color  TitleTextColor { get; set; } = Xamarin.Forms.Color.Black;
        public Xamarin.Forms.Color  CancelButtonTextColor { get; set; } = Xamarin.Forms.Color.Blue;
        public Xamarin.Forms.Color MenuBackgroundColor { get; set; } = Xamarin.Forms.Color.White;
        public Xamarin.Forms.Color SeparatorColor { get; set; } = Xamarin.Forms.Color.LightGray;
        public Xamarin.Forms.Color MenuItemsTextColor { get; set; } = Xamarin.Forms.Color.Black;
        public Xamarin.Forms.LayoutOptions TitleHorizontalOptions { get; set; } = Xamarin.Forms.LayoutOptions.Center;
        public Xamarin.Forms.Thickness MenuItemsPadding { get; set; } = _defaultMenuItemsPadding;
        public string CancelButtonText { get; set; } = _defaultCancelButtonText;
    }
}
