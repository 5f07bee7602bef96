using ActionMode = Android.Support.V7.View.ActionMode;

namespace QuariLix.Droid.Helpers
{
    /// <summary>
    /// Holds what other code of the app needs to reach from the running activity.
    /// </summary>
    public static class ContextManager
    {
        /// <summary>
        /// The running action mode, or null.
        /// </summary>
        public static ActionMode LastActionMode { get; set; }
    }
}
