using System.Collections.Generic;
using BrilaRo.CustomComponents;
using Xamarin.Forms;
using Xunit;

namespace Tests
{
    public class ContentViewWithTouchFeedbackTests
    {
        public ContentViewWithTouchFeedbackTests()
        {
            TestPlatform.Start();
        }

        [Fact]
        public void TapRunsCommandWithItsParameterThenClicked()
        {
            // Both handlers write to one list, so the assertion checks their order as well as the
            // parameter.
            var calls = new List<string>();
            var view = new ContentViewWithTouchFeedback
            {
                Command = new Command<string>(parameter => calls.Add("command " + parameter)),
                CommandParameter = "item",
            };
            view.Clicked += (sender, e) => calls.Add("clicked");

            ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view);

            Assert.Equal(new[] { "command item", "clicked" }, calls);
        }

        [Fact]
        public void IdleColorDerivesTheHighlightUnlessItWasSet()
        {
            var dark = new ContentViewWithTouchFeedback { IdleColor = Color.FromHsla(0, 0, 0.2) };
            var light = new ContentViewWithTouchFeedback { IdleColor = Color.FromHsla(0, 0, 0.8) };
            // HighlightColor is set before IdleColor, so the later idle change must leave the
            // hand-set red alone.
            var set = new ContentViewWithTouchFeedback { HighlightColor = Color.Red };
            set.IdleColor = Color.Black;

            // Idle luminosity 0.2 is expected to give 0.35 and 0.8 to give 0.65: a shift of 0.15
            // toward the middle, compared to three decimal places.
            Assert.Equal(0.35, dark.HighlightColor.Luminosity, 3);
            Assert.Equal(0.65, light.HighlightColor.Luminosity, 3);
            Assert.Equal(Color.Red, set.HighlightColor);
        }
    }
}
