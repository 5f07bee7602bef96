using System;
using System.Threading;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using QuariLix.Droid;
using QuariLix.Droid.Helpers;
using ActionMode = Android.Support.V7.View.ActionMode;

namespace QuariLix.Start
{
    /// <summary>
    /// Plays Android's part and no more: creates and starts MainActivity on the Android stand-in,
    /// passes a permission result, an action mode and a back press on, and prints what the device
    /// shows.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A text selection's callback, as the system starts one.
        /// </summary>
        private class SelectionCallback : ActionMode.ICallback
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
        /// The arguments set the device: an API level (a number), "tablet", "no-play-services" and
        /// "map-fails".
        /// </summary>
        public static int Main(string[] args)
        {
            foreach (string arg in args)
            {
                switch (arg)
                {
                    case "tablet": AndroidDevice.IsTablet = true; break;
                    case "no-play-services": AndroidDevice.HasGooglePlayServices = false; break;
                    case "map-fails": AndroidDevice.MapStarts = false; break;
                    default: AndroidDevice.ApiLevel = int.Parse(arg); break;
                }
            }

            Console.WriteLine($"device: API {AndroidDevice.ApiLevel}, {(AndroidDevice.IsTablet ? "tablet" : "phone")}, "
                + $"Google Play services {(AndroidDevice.HasGooglePlayServices ? "present" : "missing")}, map {(AndroidDevice.MapStarts ? "starts" : "fails")}");
            AndroidDevice.PrintsShown = true;

            var activity = new MainActivity();
            activity.PerformCreate(new Bundle());
            Console.WriteLine($"window: system UI 0x{(int)activity.Window.DecorView.SystemUiVisibility:x}, flags {activity.Window.Flags}, "
                + $"orientation {activity.RequestedOrientation}");
            activity.PerformStart();

            activity.OnRequestPermissionsResult(1, new[] { "android.permission.ACCESS_FINE_LOCATION" }, new[] { Permission.Granted });

            ActionMode mode = activity.StartSupportActionMode(new SelectionCallback());
            Console.WriteLine($"ContextManager.LastActionMode: {(ContextManager.LastActionMode == mode ? "the running mode" : "none")}");
            mode.Finish();
            Console.WriteLine($"ContextManager.LastActionMode after the mode finished: {ContextManager.LastActionMode?.ToString() ?? "none"}");

            Console.WriteLine("back pressed");
            activity.OnBackPressed();

            if (AlertDialog.Showing != null)
            {
                // The app exits from the alert's button, a couple of seconds after its toast.
                AlertDialog.Showing.PressNegativeButton();
                Thread.Sleep(10000);
                Console.WriteLine("QuariLix did not close");
                return 1;
            }

            return 0;
        }
    }
}
