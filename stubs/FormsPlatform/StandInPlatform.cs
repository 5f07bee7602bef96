// Stand-in for the Xamarin.Forms platform that a device gives: sets up Device and the system
// resources, loads an Application and gives each WebView in its pages a WebViewBrowser.
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsPlatform
{
    public static class StandInPlatform
    {
        /// <summary>
        /// Runtime platform Android unless another (Device.iOS) is asked for.
        /// </summary>
        public static void Init(string runtimePlatform = Device.Android)
        {
            Device.PlatformServices = new PlatformServices(runtimePlatform);
            Device.Info = new StandInDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        public static void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            application.DescendantAdded += (sender, e) => AttachBrowsers(e.Element);
            // Modal pages are parented to the application without being added as its children.
            application.ModalPushed += (sender, e) => AttachBrowsers(e.Modal);
            AttachBrowsers(application);
            application.SendStart();
        }

        private static void AttachBrowsers(Element element)
        {
            if (element is WebView webView)
            {
                WebViewBrowser.Attach(webView);
            }

            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                AttachBrowsers(child);
            }
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        private class StandInDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }
    }
}
