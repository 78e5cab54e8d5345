// Stand-in for the Xamarin.Forms platform of the phone head: the services Xamarin.Forms asks of a
// platform, with the main thread of Telefono as the phone's UI thread.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenraLix.Consola
{
    class Plataforma : IPlatformServices
    {
        /// <summary>
        /// Indexed by GetNamedSize with (int)size, one entry per NamedSize value in the enum's
        /// order. A size whose value is 3 gives 16, and a value of 10 or more would throw
        /// IndexOutOfRangeException.
        /// </summary>
        static readonly double[] Tamanos = { 14, 10, 12, 16, 20, 16, 14, 24, 18, 12 };
        readonly Telefono _telefono;

        public Plataforma(Telefono telefono) { _telefono = telefono; }

        /// <summary>
        /// True on every thread except Telefono's loop thread, so Xamarin.Forms sends UI work
        /// through BeginInvokeOnMainThread.
        /// </summary>
        public bool IsInvokeRequired => !_telefono.EnHiloPrincipal;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Queues the action behind whatever Telefono already holds; once Telefono is disposed,
        /// Post drops it silently.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => _telefono.Post(_ => action(), null);

        // Each tick runs on the main thread; the timer goes on while the callback says true.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // Declared before the Timer is built so that the lambda can re-arm or dispose it. The
            // timer is one-shot: each tick posts the callback to the main thread and is armed
            // again only after a true result, so ticks never overlap and the next interval starts
            // after the callback has run.
            Timer reloj = null;
            reloj = new Timer(_ => _telefono.Post(__ =>
            {
                if (callback())
                    reloj.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    reloj.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => Tamanos[(int)size];
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// These services are never provided. When one is called inside work that Telefono runs,
        /// its loop prints the message as an Error line and goes on.
        /// </summary>
        public Ticker CreateTicker() => throw new NotSupportedException();
        public string GetHash(string input) => throw new NotSupportedException();
        public string GetMD5Hash(string input) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
    }

    class Pantalla : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class RecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
