/*
 * Shows a modal alert popup through Rg.Plugins.Popup, with a title, subtitle, image, a cancel
 * button and an optional confirm button. Every new alert first copies the static Default* values
 * onto its controls. The fluent setters then return the same instance so calls can be chained
 * before ShowAsync. ShowAsync pushes the page and hands back a task. The button handlers remove
 * the popup and complete that task with true for confirm or false for cancel. The layout stays
 * single-button until SetConfirmButtonText receives non-empty text.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrilaRo.Utilities.Extensions;

namespace BrilaRo.CustomComponents {
    public partial class CustomAlert : PopupPage {
        public static string DefaultTitleFontFamily { get; set; }

        public static string DefaultSubtitleFontFamily { get; set; }

        public static string DefaultCancelButtonText { get; set; } = "OK";

        public static Color DefaultConfirmButtonTextColor { get; set; } = Color.FromHex("01AAF8");

        public static Color DefaultCancelButtonTextColor { get; set; } = Color.FromHex("333333");

        public static Color DefaultBackgroundColor { get; set; } = Color.White;

        public static Color DefaultSeparatorColor { get; set; } = Color.FromHex("FFE5E5E5");

        public static Color DefaultTitleTextColor { get; set; } = Color.Black;

        public static Color DefaultSubtitleTextColor { get; set; } = Color.Black;

        /// <summary>
        /// Remembered so MakeRightButtonVisible can give the cancel button its own colour back
        /// after single-button mode painted it with the confirm colour.
        /// </summary>
        Color _cancelButtonTextColor = DefaultCancelButtonTextColor;
        /// <summary>
        /// Null until the first ShowAsync. A new one is created only once the previous one has
        /// completed, so each showing gets its own result.
        /// </summary>
        TaskCompletionSource<bool> _taskCompletionSource;

        /// <summary>
        /// The "Ok" default here replaces DefaultCancelButtonText. For example, with
        /// DefaultCancelButtonText set to "Close", this constructor still shows "Ok" unless a text
        /// is passed.
        /// </summary>
        public CustomAlert(string titleText, string subtitleText, string cancelButtonText = "Ok") {
            InitializeComponent();
            // The defaults go first, so the given texts stay.
            CommonInit();

            TitleLabel.Text = titleText;
            SubtitleLabel.Text = subtitleText;
            CancelButton.Text = cancelButtonText;
        }

        /// <summary>
        /// Keeps DefaultCancelButtonText on the cancel button.
        /// </summary>
        public CustomAlert() {
            InitializeComponent();
            CommonInit();
        }

        public CustomAlert SetTitle(string title) {
            TitleLabel.Text = title;
            return this;
        }

        public CustomAlert SetSubtitle(string subtitle) {
            SubtitleLabel.Text = subtitle;
            return this;
        }

        public CustomAlert SetCancelButtonText(string cancelButtonText) {
            CancelButton.Text = cancelButtonText;
            return this;
        }

        /// <summary>
        /// Null or empty text collapses the row to the cancel button alone. Any other text shows
        /// the confirm button and the separator between the two.
        /// </summary>
        public CustomAlert SetConfirmButtonText(string confirmButtonText) {
            if (string.IsNullOrEmpty(confirmButtonText)) {
                MakeLeftButtonFillTheSpace();
            }
            else {
                MakeRightButtonVisible();
            }

            ConfirmButton.Text = confirmButtonText;
            return this;
        }

        public CustomAlert SetImage(string alertImage) {
            AlertImage.Source = alertImage;
            return this;
        }

        public CustomAlert SetSeparatorColor(Color separatorColor) {
            AboveButtonsSeparator.Color = separatorColor;
            ButtonsSeparator.Color = separatorColor;
            return this;
        }

        /// <summary>
        /// The stored copy survives a switch to single-button mode and back.
        /// </summary>
        public CustomAlert SetCancelButtonTextColor(Color cancelButtonTextColor) {
            CancelButton.TextColor = cancelButtonTextColor;
            _cancelButtonTextColor = cancelButtonTextColor;
            return this;
        }

        /// <summary>
        /// The sole cancel button in single-button mode copied the confirm colour when that mode
        /// was set, so changing it here later does not reach that button.
        /// </summary>
        public CustomAlert SetConfirmButtonTextColor(Color confirmButtonTextColor) {
            ConfirmButton.TextColor = confirmButtonTextColor;
            return this;
        }

        public CustomAlert SetTitleFontFamily(string titleFontFamily) {
            TitleLabel.FontFamily = titleFontFamily;
            return this;
        }

        public CustomAlert SetSubtitleFontFamily(string subtitleFontFamily) {
            SubtitleLabel.FontFamily = subtitleFontFamily;
            return this;
        }

        public CustomAlert SetButtonsFontFamily(string buttonsFontFamily) {
            CancelButton.FontFamily = buttonsFontFamily;
            ConfirmButton.FontFamily = buttonsFontFamily;
            return this;
        }

        public CustomAlert SetTitleTextColor(Color titleTextColor) {
            TitleLabel.TextColor = titleTextColor;
            return this;
        }

        public CustomAlert SetSubtitleTextColor(Color subtitleTextColor) {
            SubtitleLabel.TextColor = subtitleTextColor;
            return this;
        }

        /// <summary>
        /// The buttons share the frame colour so the row blends into the alert.
        /// </summary>
        public CustomAlert SetBackgroundColor(Color backgroundColor) {
            MainFrame.BackgroundColor = backgroundColor;
            CancelButton.BackgroundColor = backgroundColor;
            ConfirmButton.BackgroundColor = backgroundColor;
            return this;
        }

        /// <summary>
        /// A second call while a showing is still pending does not push the page again. It awaits
        /// the same task and gets the same result.
        /// </summary>
        public async Task<bool> ShowAsync() {
            if (_taskCompletionSource == null || _taskCompletionSource.Task.IsCompleted) {
                _taskCompletionSource = new TaskCompletionSource<bool>();

                await PopupNavigation.Instance.PushAsync(this);
            }

            // The push only displays the page. The result arrives later, when a button handler
            // completes the source.
            return await _taskCompletionSource.Task;
        }

        /// <summary>
        /// The order matters. Defaults come first, and then the single-button layout copies the
        /// default confirm colour onto the cancel button. Background taps are disabled, so the task
        /// can only complete through a button.
        /// </summary>
        void CommonInit() {
            SetDefaultValues();

            MakeLeftButtonFillTheSpace();

            CloseWhenBackgroundIsClicked = false;
        }

        void SetDefaultValues() {
            SetCancelButtonText(DefaultCancelButtonText);
            SetConfirmButtonTextColor(DefaultConfirmButtonTextColor);
            SetCancelButtonTextColor(DefaultCancelButtonTextColor);
            SetBackgroundColor(DefaultBackgroundColor);
            SetSeparatorColor(DefaultSeparatorColor);
            SetTitleTextColor(DefaultTitleTextColor);
            SetSubtitleTextColor(DefaultSubtitleTextColor);

            // Unset font families leave the label's existing font in place.
            if (!DefaultTitleFontFamily.IsNullOrEmpty()) {
                SetTitleFontFamily(DefaultTitleFontFamily);
            }

            if (!DefaultSubtitleFontFamily.IsNullOrEmpty()) {
                SetSubtitleFontFamily(DefaultSubtitleFontFamily);
            }
        }

        /// <summary>
        /// The popup is dismissed before the result is set, so an awaiting caller resumes only
        /// after the alert has left the screen. TrySetResult ignores repeated taps once a result
        /// exists.
        /// </summary>
        async void Handle_CancelButtonClickedAsync(object sender, System.EventArgs e) {
            await DismissPopupAsync();

            _taskCompletionSource.TrySetResult(false);
        }

        async void Handle_ConfirmButtonClickedAsync(object sender, System.EventArgs e) {
            await DismissPopupAsync();

            _taskCompletionSource.TrySetResult(true);
        }

        async Task DismissPopupAsync() {
            // Removal is attempted only when this page is still on the popup stack.
            bool popupIsStillOnStack = PopupNavigation.Instance.PopupStack.Contains(this);
            if (popupIsStillOnStack) {
                await PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// Three columns hold cancel, separator and confirm. Star, 0 and 0 give the cancel button
        /// the full width.
        /// </summary>
        void MakeLeftButtonFillTheSpace() {
            ButtonsSeparator.IsVisible = false;
            ConfirmButton.IsVisible = false;
            CancelButton.TextColor = ConfirmButton.TextColor;
            ButtonsGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition {Width = new GridLength(0)},
                    new ColumnDefinition {Width = new GridLength(0)}
                };

        }

        /// <summary>
        /// Star, 1 and star split the row evenly around a one-unit separator column.
        /// </summary>
        void MakeRightButtonVisible() {
            ButtonsSeparator.IsVisible = true;
            ConfirmButton.IsVisible = true;
            CancelButton.TextColor = _cancelButtonTextColor;
            ButtonsGrid.ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition {Width = new GridLength(1)},
                    new ColumnDefinition {Width = GridLength.Star}
                };
        }
    }
}
