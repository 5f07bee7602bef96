using System;
using System.Threading.Tasks;
using FormsPlatform;
using Xamarin.Forms;
using Xunit;

// Xamarin.Forms keeps static state (Device, Application.Current): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    internal static class TestPlatform
    {
        /// <summary>
        /// Sets up the platform stand-in and loads a new application whose main page is given.
        /// </summary>
        internal static Application Start(Page mainPage = null, string runtimePlatform = Device.Android)
        {
            StandInPlatform.Init(runtimePlatform);
            var application = new Application { MainPage = mainPage ?? new ContentPage() };
            StandInPlatform.LoadApplication(application);
            return application;
        }

        /// <summary>
        /// Waits for a condition that asynchronous handlers make true; fails after ten seconds.
        /// </summary>
        internal static async Task WaitUntil(Func<bool> condition)
        {
            for (int waited = 0; !condition(); waited += 20)
            {
                Assert.True(waited < 10000, "timed out");
                await Task.Delay(20);
            }
        }
    }
}
