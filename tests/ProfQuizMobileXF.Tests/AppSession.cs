using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using ProfQuizMobileXF.Droid;
using QuizServer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ProfQuizMobileXF.Tests
{
    /// <summary>
    /// One run of the app as a user has it: its own personal folder (HOME), a quiz server
    /// stand-in on this machine, and MainActivity started as Android starts it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string AuthCode = "YOUR_AUTH_CODE";

        public string Home { get; }
        /// <summary>The port of this session's quiz server, which QUIZ_API_HOST names.</summary>
        public int Port { get; }
        public Server Server { get; private set; }
        public MainActivity Activity { get; private set; }

        public AppSession(bool withServer = true, string authCode = AuthCode, string dataPath = null)
        {
            Home = Path.Combine(Path.GetTempPath(), "profquiz-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Port = FreePort();
            if (withServer)
                StartServer(authCode, dataPath);
            Environment.SetEnvironmentVariable("QUIZ_API_HOST", "http://127.0.0.1:" + Port);
        }

        public static string DefaultData => Path.Combine(AppContext.BaseDirectory, "data.json");

        /// <summary>A new server on the same port, e.g. with changed content.</summary>
        public void StartServer(string authCode = AuthCode, string dataPath = null)
        {
            Server?.Dispose();
            Server = new Server(Port, authCode, dataPath ?? DefaultData);
            Server.Start();
        }

        /// <summary>A new server on the same port whose content is the default data as changeData leaves it.</summary>
        public void StartServer(Action<JObject> changeData)
        {
            var data = JObject.Parse(File.ReadAllText(DefaultData));
            changeData(data);
            string path = Path.Combine(Home, "changed.json");
            File.WriteAllText(path, data.ToString());
            StartServer(dataPath: path);
        }

        /// <summary>Android starts MainActivity; waits until the first screen is loaded.</summary>
        public AppSession Start()
        {
            Activity?.Destroy();
            Activity = new MainActivity();
            Activity.Create();
            WaitUntil(() => UserDialogs.Instance.LastLoading != null && !UserDialogs.Instance.LastLoading.IsShowing);
            Thread.Sleep(100); // the toast follows the hidden loading dialog
            return this;
        }

        public NavigationPage Navigation => (NavigationPage)Application.Current.MainPage;

        public Page Top => Navigation.CurrentPage;

        public T Find<T>(string name) where T : Element => Top.FindByName<T>(name);

        public Alert LastAlert => HeadlessRenderer.Alerts.LastOrDefault();

        /// <summary>A finger on a view.</summary>
        public static void Tap(View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
        }

        /// <summary>The answer row (1 to 5) that shows this answer on the game page.</summary>
        public int AnswerRow(string answer) =>
            Enumerable.Range(1, 5).First(n => Find<Label>("lblAw" + n).Text == answer);

        public void Tick(string answer) => Tap(Find<Image>("imgAw" + AnswerRow(answer)));

        /// <summary>The text of this label in each row the list shows.</summary>
        public string[] RowTexts(string listName, string labelName) =>
            ((ITemplatedItemsView<Cell>)Find<ListView>(listName)).TemplatedItems
                .Select(c => ((ViewCell)c).FindByName<Label>(labelName).Text).ToArray();

        public void TapRow(string listName, int index) => Find<ListView>(listName).NotifyRowTapped(index, null);

        public void TapToolbar(string text) =>
            ((IMenuItemController)Top.ToolbarItems.Concat(Navigation.ToolbarItems).First(i => i.Text == text)).Activate();

        /// <summary>The "⋮" menu, then the option with this text.</summary>
        public void Menu(string option)
        {
            TapToolbar("\x22ee");
            UserDialogs.Instance.ChooseAction(option);
        }

        /// <summary>Waits until the list on the top page shows items other than these, as when its load returns.</summary>
        public void WaitForNewItems(string listName, object oldItems = null) =>
            WaitUntil(() => Find<ListView>(listName)?.ItemsSource is object items && items != oldItems);

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed > TimeSpan.FromSeconds(seconds))
                    throw new TimeoutException("The app did not get there in time.");
                Thread.Sleep(20);
            }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Activity?.Destroy();
            Server?.Dispose();
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
