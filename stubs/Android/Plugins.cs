// Stand-ins for the Android plugins and services that MainActivity starts, none served here:
// Xamarin.Essentials' Android Platform.Init, Google Play services, App Center, TK.CustomMap,
// FFImageLoading, CarouselView, Plugin.Permissions and Rg.Plugins.Popup's Android part. Each
// records on the AndroidDevice what it is given; the device's state decides their answers.
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            // Only records the call; the real Init keeps the activity for later Essentials calls.
            AndroidDevice.Show("Xamarin.Essentials.Platform.Init");
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // Only Success or ServiceMissing come back here; Google Play services can also report
            // other codes, such as an update being required.
            return AndroidDevice.HasGooglePlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            AndroidDevice.Show($"App Center event: {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            AndroidDevice.Show($"App Center error: {exception.Message}");
        }
    }
}

namespace TK.CustomMap.Droid
{
    public static class TKGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            IsInitialized = AndroidDevice.MapStarts;
            AndroidDevice.Show($"TKGoogleMaps.Init: {(IsInitialized ? "started" : "failed")}");
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
            AndroidDevice.Show($"CachedImageRenderer.Init: fast renderer {enableFastRenderer}");
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        public static void Init()
        {
            AndroidDevice.Show("CarouselViewRenderer.Init");
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            for (int i = 0; i < permissions.Length; i++)
            {
                AndroidDevice.Show($"Permissions: request {requestCode} {permissions[i]} {grantResults[i]}");
            }
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
            AndroidDevice.Show("Popup.Init");
        }

        /// <summary>
        /// Closes the top popup and returns true; with none open, calls the handler and returns
        /// false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            // Unlike Rg.Plugins.Popup, the top popup is not asked through SendBackButtonPressed
            // whether to stay open; it is always popped.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync();
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
