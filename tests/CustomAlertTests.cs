using System.Threading.Tasks;
using BrilaRo.CustomComponents;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class CustomAlertTests
    {
        public CustomAlertTests()
        {
            TestPlatform.Start();
        }

        [Theory]
        [InlineData("ConfirmButton", true)]
        [InlineData("CancelButton", false)]
        public async Task ShowAsyncAnswersTheClickedButtonAndLeavesThePopupStack(string buttonName, bool expectedAnswer)
        {
            var alert = new CustomAlert().SetTitle("Delete?").SetConfirmButtonText("Delete");

            // The task is taken before any click, so it must still be pending while the alert sits
            // on the popup stack.
            Task<bool> answer = alert.ShowAsync();
            Assert.Contains(alert, PopupNavigation.Instance.PopupStack);
            Assert.False(answer.IsCompleted);

            // Each InlineData row names the button to click and the answer the task must give:
            // confirm gives true, cancel gives false.
            alert.FindByName<Button>(buttonName).SendClicked();

            Assert.Equal(expectedAnswer, await answer);
            Assert.DoesNotContain(alert, PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void ConstructorTextsStayAndOneButtonFillsTheRow()
        {
            var alert = new CustomAlert("Title", "Text", "Close");

            Assert.Equal("Title", alert.FindByName<Label>("TitleLabel").Text);
            Assert.Equal("Text", alert.FindByName<Label>("SubtitleLabel").Text);
            Assert.Equal("Close", alert.FindByName<Button>("CancelButton").Text);
            Assert.False(alert.FindByName<Button>("ConfirmButton").IsVisible);
            // With only a cancel text, the first column takes the whole row and the third is cut
            // to width 0.
            Assert.Equal(GridLength.Star, alert.FindByName<Grid>("ButtonsGrid").ColumnDefinitions[0].Width);
            Assert.Equal(0, alert.FindByName<Grid>("ButtonsGrid").ColumnDefinitions[2].Width.Value);
            // The lone button takes the confirm colour.
            Assert.Equal(CustomAlert.DefaultConfirmButtonTextColor, alert.FindByName<Button>("CancelButton").TextColor);
        }

        [Fact]
        public void TwoButtonsSplitTheRowAndTheCancelColourComesBack()
        {
            // The cancel colour is set while the cancel button is alone and wears the confirm
            // colour; adding a confirm text must bring the red back.
            var alert = new CustomAlert().SetCancelButtonTextColor(Color.Red).SetConfirmButtonText("Yes");

            Assert.True(alert.FindByName<Button>("ConfirmButton").IsVisible);
            Assert.True(alert.FindByName<BoxView>("ButtonsSeparator").IsVisible);
            Assert.Equal(GridLength.Star, alert.FindByName<Grid>("ButtonsGrid").ColumnDefinitions[2].Width);
            Assert.Equal(Color.Red, alert.FindByName<Button>("CancelButton").TextColor);
        }

        [Fact]
        public void ClassWideDefaultsReachNewAlerts()
        {
            // Only the cancel text is saved, since the title font family is put back to null in
            // finally.
            string defaultCancelButtonText = CustomAlert.DefaultCancelButtonText;
            try
            {
                CustomAlert.DefaultCancelButtonText = "Dismiss";
                CustomAlert.DefaultTitleFontFamily = "Serif";

                var alert = new CustomAlert();

                Assert.Equal("Dismiss", alert.FindByName<Button>("CancelButton").Text);
                Assert.Equal("Serif", alert.FindByName<Label>("TitleLabel").FontFamily);
                // The separator colour was not changed, so it must still show the class default.
                Assert.Equal(CustomAlert.DefaultSeparatorColor, alert.FindByName<BoxView>("ButtonsSeparator").Color);
            }
            finally
            {
                CustomAlert.DefaultCancelButtonText = defaultCancelButtonText;
                CustomAlert.DefaultTitleFontFamily = null;
            }
        }
    }
}
