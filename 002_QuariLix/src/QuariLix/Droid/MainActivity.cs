using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.View;
using Android.Views;
using Android.Widget;
using FFImageLoading.Forms.Platform;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using TK.CustomMap.Droid;
using Xamarin.Essentials;
using QuariLix.Droid.Helpers;
using ActionMode = Android.Support.V7.View.ActionMode;

namespace QuariLix.Droid
{
    [Activity(Label = "QuariLix", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, LaunchMode = LaunchMode.SingleTask,
              ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private bool _isShowingAlert = false;

        /// <summary>
        /// Forwards permission results to the Permissions plugin so its pending requests can
        /// complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override ActionMode StartSupportActionMode(ActionMode.ICallback callback)
        {
            var action = base.StartSupportActionMode(callback);
            // Remembers the running action mode so other code can reach it through ContextManager;
            // cleared when the mode finishes.
            ContextManager.LastActionMode = action;
            return action;
        }

        public override void OnSupportActionModeFinished(ActionMode mode)
        {
            ContextManager.LastActionMode = null;
            base.OnSupportActionModeFinished(mode);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Manually tell Xamarin Forms which toolbar and tablayouts to use.
            // For reference visit https://stackoverflow.com/questions/39016714/how-to-get-fragmentactivity-resource-id-value-for-formsappcompatactivity
            // and https://forums.xamarin.com/discussion/145433/overriding-toolbarresource-and-tablayoutresource-doesn-t-work
            TabLayoutResource = Resource.Layout.Tabbar;
            // Both resources must be set before base.OnCreate, which inflates them.
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            // Popup and Essentials need the activity before Forms is initialised and the app is
            // loaded.
            Popup.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetUIFlags();

            // Setup Renderers to use fastest measurements
            if (ShouldEnableFastRenderers()) Xamarin.Forms.Forms.SetFlags("FastRenderers_Experimental");
            // SetFlags only takes effect when called before Forms.Init.
            Xamarin.Forms.Forms.Init(this, savedInstanceState);

            TKGoogleMaps.Init(this, savedInstanceState);
            // A map start-up failure is reported to App Center instead of stopping start-up.
            if (!TKGoogleMaps.IsInitialized)
            {
                Crashes.TrackError(new Exception("TKGoogleMap couldn't be initialized."), null);
            }

            // Setup Carousels
            global::CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

            // Setup Image Loaders, qhich doesn't support Fast Rendering
            CachedImageRenderer.Init(ShouldEnableFastRenderers());

            // Loading the app must follow every renderer Init call above, since pages are built
            // from here.
            LoadApplication(new App());

            // Device.Idiom is read after Forms.Init, which is where it gets its value.
            LockOrientationOnPhones();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Runs on every start, so returning to the app repeats the check until the alert
            // appears.
            HandleGooglePlayServicesIssues();
        }

        private void HandleGooglePlayServicesIssues()
        {
            //Check to see whether Google Play Services is on the user's device and up to date.
            //Use ConnectionResult.SUCCESS to see if the connection to service was successfull.
            //If it's anything else than success Google Play Services is either disabled or just updated.
            var connectionResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);

            //in case Google Play Services are not available and not currently showing a Dialog.
            if (connectionResult != ConnectionResult.Success && !_isShowingAlert)
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetMessage("The map cannot be loaded. Please check that Google Play Services is enabled / up to date and restart the app." +
                    " If the problem persists, contact customer service support@service.example");

                //custom message and default close action
                builder.SetNegativeButton("Close QuariLix", async (senderAlert, args) =>
                {
                    await HandleAppClosingAsync();
                });

                var alert = builder.Create();

                //use ShowEvent to keep track of current Dialogs of type AlertDialog
                alert.ShowEvent += delegate
                {
                    _isShowingAlert = true;
                };

                //intercept the DismissEvent to also close app when Dialog is dismissed.
                alert.DismissEvent += async delegate
                {
                    await HandleAppClosingAsync();
                };

                alert.Show();

                //Track Event for statistics
                Analytics.TrackEvent("Google Play Services isn't enabled / up to date. App restart requested.", new Dictionary<string, string>());
            }
        }

        private async Task HandleAppClosingAsync()
        {
            // Reset first so the flag does not stay set if the alert is shown again before exit.
            _isShowingAlert = false;
            Toast.MakeText(this, "Closing QuariLix...", ToastLength.Short).Show();
            // Delay gives the short toast about two seconds on screen before the process ends.
            await Task.Delay(2000);
            System.Environment.Exit(0);
        }

        private void SetUIFlags()
        {
            // Level 21 is the first level where the window can draw system bar backgrounds.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                //Toggle the stable and fullscreen layout flags
                var statusBarVisibility = (int)Window.DecorView.SystemUiVisibility;
                // XOR toggles rather than sets: if a flag is already on, this turns it off.
                statusBarVisibility ^= (int)SystemUiFlags.LayoutStable;
                statusBarVisibility ^= (int)SystemUiFlags.LayoutFullscreen;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)statusBarVisibility;

                //Let the window draw the system bar backgrounds
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }
        }

        private bool ShouldEnableFastRenderers()
        {
            //If the Android version has reeported issues with SVG Android -> Then we don't allow the SetFlags to be called for performance improvements
            //But if the Android version is not 21 then we allow the improvements
            //21 = BuildVersionCodes.Lollipop
            //23 = BuildVersionCodes.M
            var buildVersion = Android.OS.Build.VERSION.SdkInt;
            // Levels 21 and 23 disable fast renderers; every other level enables them, including
            // ones below 21.
            if (buildVersion == BuildVersionCodes.Lollipop || buildVersion == BuildVersionCodes.M)
            {
                return false;
            }
            return true;
        }

        private void LockOrientationOnPhones()
        {
            // Tablets keep the requested orientation set here; the Activity attribute still asks
            // for portrait.
            if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public override void OnBackPressed()
        {
            // Popup gets the back press first and calls base.OnBackPressed only when no popup
            // handles it.
            Popup.SendBackPressed(base.OnBackPressed);
        }
    }
}
