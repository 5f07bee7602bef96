using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using BrilaRo.CustomComponents;
using QuariLix;
using QuariLix.Droid;
using QuariLix.Droid.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ActionMode = Android.Support.V7.View.ActionMode;

namespace Tests
{
    public class MainActivityTests
    {
        /// <summary>
        /// Returns true from OnCreateActionMode so the mode can start; the test only checks where
        /// the mode is kept.
        /// </summary>
        private class Callback : ActionMode.ICallback
        {
            public bool OnCreateActionMode(ActionMode mode)
            {
                return true;
            }

            public void OnDestroyActionMode(ActionMode mode)
            {
            }
        }

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// activity.
        /// </summary>
        private readonly MainActivity _activity = new MainActivity();

        public MainActivityTests()
        {
            // A new device: each start is a new process there.
            AndroidDevice.Shown.Clear();
            AndroidDevice.ApiLevel = 29;
            AndroidDevice.IsTablet = false;
            AndroidDevice.HasGooglePlayServices = true;
            AndroidDevice.MapStarts = true;
            FormsAppCompatActivity.TabLayoutResource = 0;
            FormsAppCompatActivity.ToolbarResource = 0;
            // An empty flag list, so the fast renderer check sees only what OnCreate sets.
            Device.SetFlags(new string[0]);
        }

        [Theory]
        [InlineData(19, false, true, true)]
        [InlineData(21, false, false, false)]
        [InlineData(23, true, true, false)]
        public void OnCreateSetsUpTheDeviceAndLoadsTheApp(int apiLevel, bool isTablet, bool mapStarts, bool fastRenderers)
        {
            AndroidDevice.ApiLevel = apiLevel;
            AndroidDevice.IsTablet = isTablet;
            AndroidDevice.MapStarts = mapStarts;

            _activity.PerformCreate(new Bundle());

            // The resource ids are written as eight hex digits, as the activity's log line is
            // expected to give them.
            Assert.Contains($"inflated tab layout 0x{Resource.Layout.Tabbar:x8} and toolbar 0x{Resource.Layout.Toolbar:x8}", AndroidDevice.Shown);
            Assert.Equal("QuariLix", Assert.IsType<App>(Application.Current).MainPage.Title);
            Assert.Equal(fastRenderers, Device.Flags.Contains("FastRenderers_Experimental"));
            Assert.Contains($"CachedImageRenderer.Init: fast renderer {fastRenderers}", AndroidDevice.Shown);
            // The error report must appear exactly when the map start fails.
            Assert.Equal(!mapStarts, AndroidDevice.Shown.Contains("App Center error: TKGoogleMap couldn't be initialized."));
            // Phones are locked to portrait; tablets keep the unspecified orientation.
            Assert.Equal(isTablet ? ScreenOrientation.Unspecified : ScreenOrientation.Portrait, _activity.RequestedOrientation);
            // System bar drawing is expected only from API 21 on, so the 19 row expects it off.
            Assert.Equal(apiLevel >= 21, _activity.Window.Flags.HasFlag(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds));
        }

        [Fact]
        public void OnStartWithoutPlayServicesShowsOneAlertAndTellsAppCenter()
        {
            _activity.PerformStart();
            // With Play Services present, a start shows no alert.
            Assert.Null(AlertDialog.Showing);

            AndroidDevice.HasGooglePlayServices = false;
            // Two starts without Play Services must still give a single alert line, so a repeated
            // start must not stack dialogs.
            _activity.PerformStart();
            _activity.PerformStart();

            Assert.Single(AndroidDevice.Shown, line => line.StartsWith("AlertDialog: The map cannot be loaded."));
            Assert.Contains("App Center event: Google Play Services isn't enabled / up to date. App restart requested.", AndroidDevice.Shown);
            Assert.NotNull(AlertDialog.Showing);
        }

        [Fact]
        public void BackPressClosesAnOpenPopupFirst()
        {
            // The constructor loads no app; the alert needs one loaded before it can be shown.
            TestPlatform.Start();
            var alert = new CustomAlert("Title", "Text");
            // The answer task is dropped: only the alert's place on the popup stack matters here.
            _ = alert.ShowAsync();

            // The first back press closes the popup without finishing the activity; the second,
            // with no popup left, finishes it.
            _activity.OnBackPressed();

            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.DoesNotContain("MainActivity finished by back", AndroidDevice.Shown);

            _activity.OnBackPressed();
            Assert.Contains("MainActivity finished by back", AndroidDevice.Shown);
        }

        [Fact]
        public void PermissionResultsAndActionModesReachTheirKeepers()
        {
            // Request code 7 with a denied camera permission must be logged with its code,
            // permission and result.
            _activity.OnRequestPermissionsResult(7, new[] { "android.permission.CAMERA" }, new[] { Permission.Denied });
            Assert.Contains("Permissions: request 7 android.permission.CAMERA Denied", AndroidDevice.Shown);

            ActionMode mode = _activity.StartSupportActionMode(new Callback());
            Assert.Same(mode, ContextManager.LastActionMode);

            // Finishing the mode must set the kept mode back to null.
            mode.Finish();
            Assert.Null(ContextManager.LastActionMode);
        }
    }
}
