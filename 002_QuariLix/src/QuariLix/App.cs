using Xamarin.Forms;

namespace QuariLix
{
    /// <summary>
    /// The app that MainActivity loads. Its own pages are not part of this code, so it starts on
    /// an empty page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new ContentPage { Title = "QuariLix" };
        }
    }
}
