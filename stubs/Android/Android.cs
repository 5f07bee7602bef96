// Stand-in for the Android runtime types that MainActivity uses (Mono.Android is not served here):
// they record what the app does on the AndroidDevice.
using System;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.ApiLevel;
        }
    }

    public class Bundle
    {
    }
}

namespace Android.Content
{
    public class Context
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.Views
{
    [Flags]
    public enum SystemUiFlags
    {
        LayoutStable = 0x100,
        LayoutFullscreen = 0x400,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public class View
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window
    {
        public View DecorView { get; } = new View();

        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Content.Context
    {
        public Window Window { get; } = new Window();

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        /// <summary>
        /// What the device does to create and start the activity.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            AndroidDevice.Show($"{GetType().Name}.OnCreate");
        }

        protected virtual void OnStart()
        {
            AndroidDevice.Show($"{GetType().Name}.OnStart");
        }

        /// <summary>
        /// An activity's own back finishes it.
        /// </summary>
        public virtual void OnBackPressed()
        {
            // Only records the line and the activity keeps running, unlike Android, whose default
            // back press finishes the activity.
            AndroidDevice.Show($"{GetType().Name} finished by back");
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }

    public class AlertDialog
    {
        private readonly string _message;
        private readonly string _negativeButtonText;
        private readonly EventHandler<Content.DialogClickEventArgs> _negativeButtonHandler;

        private AlertDialog(string message, string negativeButtonText, EventHandler<Content.DialogClickEventArgs> negativeButtonHandler)
        {
            _message = message;
            _negativeButtonText = negativeButtonText;
            _negativeButtonHandler = negativeButtonHandler;
        }

        /// <summary>
        /// The dialog on screen, or null.
        /// </summary>
        public static AlertDialog Showing { get; private set; }

        public event EventHandler ShowEvent;

        public event EventHandler DismissEvent;

        public void Show()
        {
            Showing = this;
            AndroidDevice.Show($"AlertDialog: {_message} [{_negativeButtonText}]");
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// What the user's tap does: the button's handler runs, then the dialog is dismissed.
        /// </summary>
        public void PressNegativeButton()
        {
            AndroidDevice.Show($"AlertDialog button pressed: {_negativeButtonText}");
            _negativeButtonHandler?.Invoke(this, new Content.DialogClickEventArgs());
            Showing = null;
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public class Builder
        {
            private string _message;
            private string _negativeButtonText;
            private EventHandler<Content.DialogClickEventArgs> _negativeButtonHandler;

            /// <summary>
            /// The context is ignored here; Android's builder uses it to inflate and theme the
            /// dialog.
            /// </summary>
            public Builder(Content.Context context)
            {
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<Content.DialogClickEventArgs> handler)
            {
                _negativeButtonText = text;
                _negativeButtonHandler = handler;
                return this;
            }

            public AlertDialog Create()
            {
                return new AlertDialog(_message, _negativeButtonText, _negativeButtonHandler);
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long,
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Content.Context context, string text, ToastLength duration)
        {
            // Context and duration are ignored: the text is only recorded when shown, with no
            // display time as on Android.
            return new Toast(text);
        }

        public void Show()
        {
            AndroidDevice.Show($"Toast: {_text}");
        }
    }
}

namespace Android.Support.V7.View
{
    public class ActionMode
    {
        private readonly Xamarin.Forms.Platform.Android.FormsAppCompatActivity _activity;
        private readonly ICallback _callback;

        internal ActionMode(Xamarin.Forms.Platform.Android.FormsAppCompatActivity activity, ICallback callback)
        {
            _activity = activity;
            _callback = callback;
        }

        /// <summary>
        /// Ends the mode: the callback and then the activity are told.
        /// </summary>
        public void Finish()
        {
            _callback.OnDestroyActionMode(this);
            _activity.OnSupportActionModeFinished(this);
        }

        /// <summary>
        /// Only two members here, and OnCreateActionMode gets no menu; the support library's
        /// callback also has OnPrepareActionMode and OnActionItemClicked and passes an IMenu.
        /// </summary>
        public interface ICallback
        {
            bool OnCreateActionMode(ActionMode mode);

            void OnDestroyActionMode(ActionMode mode);
        }
    }
}
