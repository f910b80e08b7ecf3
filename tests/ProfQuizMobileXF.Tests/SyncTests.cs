/*
 * Checks how the app's local SQLite store under HOME follows the server's content. The first start
 * loads everything; a later start fetches only the rows whose stamps changed, and a changed app
 * version reloads it all. An unreachable server leaves stored content in place, while a refused
 * auth code empties it. Each check restarts the app in the same session and reads the server's
 * Calls list and the database file directly.
 */
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace ProfQuizMobileXF.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// The app's own database file under this session's HOME; a separate connection lets the
        /// test count rows.
        /// </summary>
        static SQLiteConnection Db(AppSession app) =>
            new SQLiteConnection(Path.Combine(app.Home, "Documents", "ProfQuiz.db"));

        static string[] ProfessionRows(AppSession app) => app.RowTexts("lvProfessions", "lbl2");

        [Fact]
        public void FirstStartStoresAllContentAndALaterStartFetchesOnlyWhatChanged()
        {
            using var app = new AppSession().Start();

            AppSession.WaitUntil(() => UserDialogs.Instance.Toasts.Contains("DB updated"));
            Assert.Equal(new[] { "MODUL ELEKTRIK", "MODUL GRUNDLAGEN" }, ProfessionRows(app));
            using (var db = Db(app))
            {
                Assert.Equal(2, db.Table<MainTopic>().Count());
                Assert.Equal(3, db.Table<Topic>().Count());
                Assert.Equal(8, db.Table<Question>().Count());
                Assert.Equal(31, db.Table<Answer>().Count());
                Assert.Equal(8, db.Table<ProfessionQuestion>().Count());
                Assert.Equal(2, db.Table<Topic>().Single(t => t.Id == 3).MainTopic_ID);
                // SyncSomeImages stores the image of question 103, so the next part can see it
                // dropped.
                Sync.SyncSomeImages(new Repo(db), new[] { 103 }).Wait();
                Assert.Equal(1, db.Table<QImage>().Count());
            }

            // The server raises question 103 and main topic 1, whose stamp stays older than topic 1's.
            app.StartServer(data =>
            {
                data["Questions"].Single(q => (int)q["ID"] == 103)["LastModified"] = (long)data["Questions"][0]["LastModified"] + 1;
                var mainTopic = data["MainTopics"].Single(t => (int)t["ID"] == 1);
                mainTopic["LastModified"] = (long)mainTopic["LastModified"] + 1;
                mainTopic["Title"] = "Elektrotechnik und Elektronik";
            });

            app.Start();

            Assert.Empty(UserDialogs.Instance.Toasts);
            // The second start shows no update toast and requests only question 103, its answers
            // and main topic 1; the topic request carries an empty id list.
            Assert.Contains("GetQues [[103]]", app.Server.Calls);
            Assert.Contains("GetAnsw [[103]]", app.Server.Calls);
            Assert.Contains("GetMainTops [[1]]", app.Server.Calls);
            Assert.Contains("GetTops [[]]", app.Server.Calls);
            using (var db = Db(app))
            {
                // The changed question's stored image is removed, and the main topic's new title
                // is saved.
                Assert.Equal(0, db.Table<QImage>().Count());
                Assert.Equal("Elektrotechnik und Elektronik", db.Table<MainTopic>().Single(t => t.Id == 1).Title);
            }

            // Another app version drops the tables and fetches everything again.
            AppSettings.LastAppVersion = "0.9.0";
            // With a different stored version, all eight questions are requested again.
            app.Start();
            AppSession.WaitUntil(() => UserDialogs.Instance.Toasts.Contains("DB updated"));
            Assert.Contains("GetQues [[101,102,103,104,105,106,201,202]]", app.Server.Calls);
        }

        [Fact]
        public void UnreachableServerKeepsStoredContentAndOutdatedAppEmptiesIt()
        {
            using var app = new AppSession().Start();

            app.Server.Dispose();
            app.Start();
            Assert.Equal("Fehler beim Laden der Daten vom Server", app.LastAlert.Title);
            // The stored content stays, so both professions still show.
            Assert.Equal(2, ProfessionRows(app).Length);

            // A load that fails after the ids came is told the same way.
            app.StartServer(data => data.Remove("Answers"));
            app.Start();
            Assert.Contains("GetAnsw [[]]", app.Server.Calls);
            Assert.Equal("Fehler beim Laden der Daten vom Server", app.LastAlert.Title);

            // A server with another auth code makes the app show the update alert and empty its
            // content: no professions, questions or answers remain.
            app.StartServer(authCode: "ANOTHER_CODE");
            app.Start();
            Assert.Equal("Aktualisierung", app.LastAlert.Title);
            Assert.Empty(ProfessionRows(app));
            using var db = Db(app);
            Assert.Equal(0, db.Table<Question>().Count());
            Assert.Equal(0, db.Table<Answer>().Count());
        }
    }
}
