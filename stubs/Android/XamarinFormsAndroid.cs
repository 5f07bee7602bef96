// Stand-in for Xamarin.Forms.Platform.Android (not served here): the activity base that loads the
// app onto the Xamarin.Forms platform stand-in, and Forms.Init / SetFlags.
using Android;
using Android.App;
using Android.OS;
using FormsPlatform;
using ActionMode = Android.Support.V7.View.ActionMode;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Sets up the platform stand-in as Android, with the idiom of the device.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            StandInPlatform.Init(Device.Android);
            Device.SetIdiom(AndroidDevice.IsTablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            AndroidDevice.Show($"Forms.Init: {Device.Idiom}, flags [{string.Join(", ", Device.Flags ?? new string[0])}]");
        }

        public static void SetFlags(params string[] flags)
        {
            Device.SetFlags(flags);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Inflates the tab layout and toolbar set at this moment.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            AndroidDevice.Show($"inflated tab layout 0x{TabLayoutResource:x8} and toolbar 0x{ToolbarResource:x8}");
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            StandInPlatform.LoadApplication(application);
            AndroidDevice.Show($"LoadApplication: {application.GetType().FullName}, MainPage {application.MainPage?.GetType().Name} \"{application.MainPage?.Title}\"");
        }

        public virtual ActionMode StartSupportActionMode(ActionMode.ICallback callback)
        {
            var mode = new ActionMode(this, callback);
            return callback.OnCreateActionMode(mode) ? mode : null;
        }

        public virtual void OnSupportActionModeFinished(ActionMode mode)
        {
        }
    }
}
