// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init, FormsApplicationActivity), which only
// builds for Android. Forms.Init sets up the platform services; LoadApplication does the
// renderer's part headless: each page shown gets IsPlatformEnabled, is laid out at the stand-in
// screen size and gets Appearing and Disappearing; list rows are created and get Appearing;
// alerts are printed, kept in Alerts and dismissed as a user tapping their button would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HeadlessSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            HeadlessRenderer.Init();
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            HeadlessRenderer.Show(application);
        }
    }

    /// <summary>The size of the stand-in device's screen, in device-independent units.</summary>
    public static class StandInScreen
    {
        public const double Width = 411;
        public const double Height = 820;
        public const double ScalingFactor = 2.625;
    }

    public class Alert
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    /// <summary>The renderer's part, done without a screen.</summary>
    public static class HeadlessRenderer
    {
        static readonly object gate = new object();
        static readonly object alertSubscriber = new object();
        static readonly List<Alert> alerts = new List<Alert>();

        /// <summary>The alerts shown since the activity started, oldest first.</summary>
        public static IReadOnlyList<Alert> Alerts
        {
            get { lock (gate) return alerts.ToList(); }
        }

        internal static void Init()
        {
            lock (gate) alerts.Clear();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, args) =>
            {
                Console.WriteLine("[alert] " + args.Title + ": " + args.Message);
                lock (gate) alerts.Add(new Alert { Title = args.Title, Message = args.Message });
                // The user taps the alert's first button.
                args.SetResult(args.Accept != null);
            });
        }

        internal static void Show(Application application)
        {
            Page main = application.MainPage;
            if (main is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Present(e.Page);
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Present(navigation.CurrentPage);
                };
                navigation.PoppedToRoot += (s, e) =>
                {
                    ((PoppedToRootEventArgs)e).PoppedPages.LastOrDefault()?.SendDisappearing();
                    Present(navigation.CurrentPage);
                };
            }
            Enable(main);
            Present((main as NavigationPage)?.CurrentPage ?? main);
            main.SendAppearing();
        }

        /// <summary>Shows a page: its elements are made ready, it is laid out at the screen size and appears.</summary>
        static void Present(Page page)
        {
            Enable(page);
            page.Layout(new Rectangle(0, 0, StandInScreen.Width, StandInScreen.Height));
            page.SendAppearing();
        }

        static void Enable(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
                if (visual is ListView list)
                {
                    list.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
                            CreateRows(list);
                    };
                    if (list.ItemsSource != null)
                        CreateRows(list);
                }
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Enable(child);
        }

        /// <summary>Creates the rows of a list, as the list's renderer does when its items are set.</summary>
        static void CreateRows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < rows.Count; i++)
            {
                Cell cell = rows[i];
                if (cell is ViewCell viewCell && viewCell.View != null)
                    Enable(viewCell.View);
                cell.SendAppearing();
            }
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Always false here, so Forms never moves a call onto a main thread; on Android it is true
        /// on any thread other than the UI thread.
        /// </summary>
        public bool IsInvokeRequired => false;

        /// <summary>
        /// Fixed at Light here; on Android it follows the system's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        // Calls for the main thread run at once, on the calling thread.
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>A plain size: text takes a line of 20 per 40 characters at the given width.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double width = double.IsInfinity(widthConstraint) ? StandInScreen.Width : widthConstraint;
            if (view is Label label)
            {
                int lines = 1 + (label.Text ?? "").Length / 40;
                return new SizeRequest(new Size(width, 20 * lines));
            }
            return new SizeRequest(new Size(Math.Min(width, 100), 40));
        }

        /// <summary>
        /// Throws here, so an image with a URI source never loads; on Android this downloads the
        /// stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("The stand-in device has no network for images.");

        /// <summary>
        /// Throws here; on Android it returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The stand-in device has no isolated storage.");

        /// <summary>
        /// Only prints the URI here; on Android it starts an activity that views the URI, such as a
        /// browser.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open uri] " + uri);

        /// <summary>
        /// The callback runs on thread-pool threads here, once per interval until it returns false;
        /// on Android it is posted to the UI thread.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[quit]");
    }

    class HeadlessTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            // Signals come every 16 ms from a thread-pool timer here; on Android they follow the
            // display's frames on the UI thread.
            timer = new Timer(_ => SendSignals(), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// The sizes are fixed here: 411 by 820 units at a factor of 2.625 gives 1078.875 by 2152.5
    /// pixels. On Android they come from the display's metrics.
    /// </summary>
    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize =>
            new Size(StandInScreen.Width * ScalingFactor, StandInScreen.Height * ScalingFactor);

        public override Size ScaledScreenSize => new Size(StandInScreen.Width, StandInScreen.Height);

        public override double ScalingFactor => StandInScreen.ScalingFactor;
    }

    class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary here, so the Device.Styles keys find no style; on Android
        /// the dictionary is filled with styles from the theme's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Keeps Application.Properties in a file in the personal folder; each value keeps its type.</summary>
    class PropertiesFile : IDeserializer
    {
        static string Path => System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".forms_properties");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(Path))
            {
                foreach (string line in File.ReadAllLines(Path))
                {
                    string[] parts = line.Split('\t');
                    object value = Convert.ChangeType(Uri.UnescapeDataString(parts[2]), Type.GetType(parts[1]), CultureInfo.InvariantCulture);
                    properties[Uri.UnescapeDataString(parts[0])] = value;
                }
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var lines = properties.Where(p => p.Value != null).Select(p => Uri.EscapeDataString(p.Key) + "\t" + p.Value.GetType().FullName
                + "\t" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            File.WriteAllLines(Path, lines);
            return Task.CompletedTask;
        }
    }
}
