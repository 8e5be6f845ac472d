// Stand-in for Xamarin.Forms' Android half (Xamarin.Forms.Platform.Android's Forms.Init): it hands
// the real Xamarin.Forms package platform services whose BeginInvokeOnMainThread posts to the main
// thread's message loop. The other services are not used by the app and throw.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Ignores both arguments and only installs the services below, whereas the Xamarin.Forms
        /// Init also carries out the rest of the Android setup.
        /// </summary>
        public static void Init(Context activity, Bundle bundle) => Device.PlatformServices = new AndroidPlatformServices();

        private class AndroidPlatformServices : IPlatformServices
        {
            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(_ => action(), null);

            /// <summary>
            /// Each member from here on throws, unlike the Xamarin.Forms services, which give
            /// answers.
            /// </summary>
            public bool IsInvokeRequired => throw new NotImplementedException();
            public OSAppTheme RequestedTheme => throw new NotImplementedException();
            public string RuntimePlatform => throw new NotImplementedException();
            public Ticker CreateTicker() => throw new NotImplementedException();
            public Assembly[] GetAssemblies() => throw new NotImplementedException();
            public string GetHash(string input) => throw new NotImplementedException();
            public string GetMD5Hash(string input) => throw new NotImplementedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotImplementedException();
            public Color GetNamedColor(string name) => throw new NotImplementedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotImplementedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotImplementedException();
            public void OpenUriAction(Uri uri) => throw new NotImplementedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotImplementedException();
            public void QuitApplication() => throw new NotImplementedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotImplementedException();
        }
    }
}
