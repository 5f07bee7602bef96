namespace BrilaRo.Utilities.DependencyServices
{
    /// <summary>
    /// Implemented by the app's platform code and registered in DependencyService; clears the
    /// platform's web view cookie store.
    /// </summary>
    public interface IClearCookies
    {
        void Clear();
    }
}
