/*
 * Plays the online mode against the session's quiz server: choosing a player name, listing open
 * games, challenging a found player, answering a challenge, and how failures are shown. Tests
 * create rivals and games directly through Sync calls to the same server, drive the screens, and
 * then read the outcome back through Sync. This lets server state be compared with what the
 * screens did. PlayAllRight depends on RightAnswer covering every question of profession 2.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Acr.UserDialogs;
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using Xamarin.Forms;
using Xunit;

namespace ProfQuizMobileXF.Tests
{
    public class OnlineTests
    {
        // Row 0 of the profession list: "Modul Elektrik", profession 2, with two questions.
        const int ProfId = 2;

        /// <summary>
        /// Keys are question ids of profession 2. PlayAllRight looks up game.CurrentQiD here, so a
        /// question missing from this map stops a play with KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<int, string> RightAnswer = new Dictionary<int, string>
        {
            [201] = "Grün-Gelb",
            [202] = "Stromstärke",
        };

        static void OpenOnline(AppSession app)
        {
            // Row 0, then the online image. Without a saved player name, this opens the name
            // prompt.
            app.TapRow("lvProfessions", 0);
            AppSession.Tap(app.Find<Image>("imgModOnline"));
        }

        /// <summary>Answers each question right, until the results show.</summary>
        static void PlayAllRight(AppSession app)
        {
            // Each pass ticks the right answer and taps continue twice: first to check, then to
            // move on. The loop ends once the top page is no longer a game, which is the results
            // page.
            while (app.Top is PageGame game)
            {
                app.Tick(RightAnswer[game.CurrentQiD]);
                AppSession.Tap(app.Find<Image>("imgContinue"));
                AppSession.Tap(app.Find<Image>("imgContinue"));
            }
            Assert.Equal("100 %", app.Find<Label>("lblPercentage").Text);
        }

        [Fact]
        public void PlayerNameIsCheckedWithTheServerAndSaved()
        {
            using var app = new AppSession().Start();
            // The name is taken first from another device id, so the app's later try with the same
            // name is refused by the server.
            Assert.NotEqual(-1, Sync.Game_SetUserName("another-device", "Gegner").Result);

            OpenOnline(app);
            UserDialogs.Instance.EnterPrompt("abc");
            // The three-letter name is refused without the server, and the prompt is closed
            // instead of left open.
            Assert.Equal("Benutzername zu kurz", app.LastAlert.Title);
            Assert.Null(UserDialogs.Instance.OpenPrompt);

            // A name held by another device gets the server's refusal, and the prompt comes back
            // for another try.
            AppSession.Tap(app.Find<Image>("imgModOnline"));
            UserDialogs.Instance.EnterPrompt("Gegner");
            AppSession.WaitUntil(() => UserDialogs.Instance.OpenPrompt != null);
            Assert.Equal("Benutzername ungültig", app.LastAlert.Title);

            UserDialogs.Instance.EnterPrompt("Lernender");
            app.WaitForNewItems("lvGames");
            Assert.IsType<PageGameSel>(app.Top);
            Assert.Equal("Lernender", AppSettings.OnlineQ_UserName);

            // A restart with the same HOME keeps the saved name, so no prompt opens. The server
            // sees this name in SetUsername twice in all: once from the prompt and once after the
            // restart.
            app.Start();
            OpenOnline(app);
            Assert.Null(UserDialogs.Instance.OpenPrompt);
            app.WaitForNewItems("lvGames");
            Assert.IsType<PageGameSel>(app.Top);
            Assert.Equal(2, app.Server.Calls.Count(c => c.StartsWith("SetUsername") && c.Contains("Lernender")));
        }

        [Fact]
        public void NewGameAgainstAFoundPlayerAndAnOpenGameAreSaved()
        {
            using var app = new AppSession().Start();
            // The app reports this device id, so games saved for `me` show up in its lists.
            int me = Sync.Game_SetUserName(Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, "Lernender").Result;
            int rival = Sync.Game_SetUserName("another-device", "Gegner").Result;
            Sync.Game_SetUserName("third-device", "Zweiter").Wait();
            // The rival opens a game against `me` with 80 points, and the list shows it under the
            // rival's name and score.
            int openGame = int.Parse(Sync.Game_SaveGame1(rival, me, ProfId, 80).Result);
            AppSettings.OnlineQ_UserName = "Lernender";

            OpenOnline(app);
            app.WaitForNewItems("lvGames");
            var games = (IEnumerable<Game>)app.Find<ListView>("lvGames").ItemsSource;
            Assert.Equal(new[] { ("Gegner", (short)80) }, games.Select(g => (g.UserName1, g.ResultUser1)));

            AppSession.Tap(app.Find<Image>("imgNewGame"));
            Assert.IsType<PageGameUserSel>(app.Top);
            app.WaitForNewItems("lvGameUser");
            var players = app.Find<ListView>("lvGameUser");
            var everyone = players.ItemsSource;
            // The player list leaves out the app's own player.
            Assert.Equal(new[] { "Gegner", "Zweiter" }, ((IEnumerable<GameUser>)everyone).Select(u => u.Name));
            app.Find<Entry>("txtUserSearch").Text = "geg";
            // Passing the full list makes the wait return only once the filtered ItemsSource has
            // replaced it.
            app.WaitForNewItems("lvGameUser", everyone);
            Assert.Equal(new[] { "Gegner" }, ((IEnumerable<GameUser>)players.ItemsSource).Select(u => u.Name));

            app.TapRow("lvGameUser", 0);
            PlayAllRight(app);
            // The result reaches the server while the results page is already shown, so the test
            // polls the rival's open games.
            AppSession.WaitUntil(() => Sync.Game_GetGames(ProfId, rival, false).Result.Any());
            var challenged = Sync.Game_GetGames(ProfId, rival, false).Result;
            Assert.Equal(new[] { ("Lernender", (short)100) }, challenged.Select(g => (g.UserName1, g.ResultUser1)));

            app.Navigation.PopAsync().Wait();
            // Two pops leave the results page and the player page. The game list then reloads,
            // which is awaited against the old list.
            app.Navigation.PopAsync().Wait();
            Assert.IsType<PageGameSel>(app.Top);
            app.WaitForNewItems("lvGames", games);
            app.TapRow("lvGames", 0);
            PlayAllRight(app);
            AppSession.WaitUntil(() => Sync.Game_GetGames(ProfId, me, true).Result.Any());
            var finished = Sync.Game_GetGames(ProfId, me, true).Result.Single();
            // Answering the open game finishes it: the finished game keeps its id and records 100
            // as ResultUser2.
            Assert.Equal((openGame, (short)100), (finished.ID, finished.ResultUser2));

            // A search waits for a silent server without holding the screen, and its failure is told.
            app.Navigation.PopAsync().Wait();
            app.WaitForNewItems("lvGames");
            AppSession.Tap(app.Find<Image>("imgNewGame"));
            app.WaitForNewItems("lvGameUser");
            app.Server.Dispose();
            // This listener accepts connections on the server's port but never answers. The search
            // must hand back control within 5 seconds while its request hangs, and stopping the
            // listener lets it fail with the alert.
            var silent = new TcpListener(IPAddress.Loopback, app.Port);
            silent.Start();
            var clock = Stopwatch.StartNew();
            app.Find<Entry>("txtUserSearch").Text = "zwei";
            Assert.InRange(clock.Elapsed.TotalSeconds, 0, 5);
            silent.Stop();
            AppSession.WaitUntil(() => app.LastAlert?.Title == "Fehler beim Laden der Daten vom Server");

            // A result the server can't take is told, not taken for saved.
            app.TapRow("lvGameUser", 0);
            // Nothing listens on the port any more, so saving this result fails and the app raises
            // the alert.
            PlayAllRight(app);
            AppSession.WaitUntil(() => app.LastAlert?.Title == "Fehler beim Speichern");
        }
    }
}
