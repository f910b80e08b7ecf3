/*
 * Plays the solo and topic modes from the synced content and checks navigation, scoring, results,
 * topic progress and question images. Open picks a profession row and a mode image. The game page
 * is then driven by ticking answer images, tapping the continue image and tapping the arrow
 * toolbar items, while WaitForQuestion and WaitUntil cover the steps that load in the background.
 * Topic progress lives in the session's HOME, so it survives app.Start, which recreates the
 * activity.
 */
using System.Linq;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using ProfQuizMobileXF.Models;
using Xamarin.Forms;
using Xunit;

namespace ProfQuizMobileXF.Tests
{
    public class PlayTests
    {
        // The profession list is sorted by Title2: row 0 is "Modul Elektrik" (2 questions),
        // row 1 "Modul Grundlagen".
        const int SmallProfession = 0, LargeProfession = 1;

        static void Open(AppSession app, int professionRow, string mode)
        {
            // The mode page must be on top before the mode image is looked up, since Find searches
            // only the top page.
            app.TapRow("lvProfessions", professionRow);
            Assert.IsType<PageModeSel>(app.Top);
            AppSession.Tap(app.Find<Image>(mode));
        }

        static Color RowColour(AppSession app, string answer) =>
            app.Find<RelativeLayout>("rlAw" + app.AnswerRow(answer)).BackgroundColor;

        static void Continue(AppSession app) => AppSession.Tap(app.Find<Image>("imgContinue"));

        static string Qid(AppSession app) => app.Find<Label>("lblQid").Text;

        /// <summary>Waits until the game shows a question to answer, or the results: a question's
        /// missing image is fetched before the question shows.</summary>
        static void WaitForQuestion(AppSession app) => AppSession.WaitUntil(() => !(app.Top is PageGame)
            || (app.Top.Title != null && app.Find<Label>("lblContinue").Text == "ANTWORTEN ÜBERPRÜFEN"));

        [Fact]
        public void ModeChoiceOpensSoloGameAndTopics()
        {
            using var app = new AppSession().Start();
            // Popping the solo game returns to the mode page, whose topics image leads to main
            // topic selection.
            Open(app, LargeProfession, "imgModSolo");
            Assert.IsType<PageGame>(app.Top);
            WaitForQuestion(app);
            app.Navigation.PopAsync().Wait();

            AppSession.Tap(app.Find<Image>("imgModTopics"));
            Assert.IsType<PageMainTopicSel>(app.Top);
        }

        [Fact]
        public void SoloQuizAsksEachQuestionOnceScoresAndShowsResults()
        {
            using var app = new AppSession().Start();
            Open(app, SmallProfession, "imgModSolo");
            // Questions are drawn in no fixed order, so ids are collected and compared sorted.
            var asked = new[] { Qid(app) }.ToList();
            Assert.Equal("Frage 1/2", app.Top.Title);

            // Continuing with nothing ticked only raises an alert and keeps the same question.
            Continue(app);
            Assert.Equal("Antworten fehlen", app.LastAlert.Title);

            for (int i = 0; i < 2; i++)
            {
                // Each question is recognised by its id, since either can come first.
                if (Qid(app) == "QiD: 201")
                {
                    // 4 answers, the right one and one wrong one ticked: 25 + 25 + 25 - 10.
                    app.Tick("Grün-Gelb");
                    app.Tick("Blau");
                    Continue(app);
                    // After checking, a ticked right answer is green, a ticked wrong one red, and
                    // an unticked wrong one stays transparent.
                    Assert.Equal(Config.Green, RowColour(app, "Grün-Gelb"));
                    Assert.Equal(Config.Red, RowColour(app, "Blau"));
                    Assert.Equal(Color.Transparent, RowColour(app, "Braun"));
                }
                else
                {
                    // 3 answers, only the wrong ones ticked: -30 is clamped to 0.
                    app.Tick("Spannung");
                    app.Tick("Widerstand");
                    Continue(app);
                    // A right answer left unticked is marked red too.
                    Assert.Equal(Config.Red, RowColour(app, "Stromstärke"));
                }
                // After checking, the label changes, and the next Continue moves on to the next
                // question or to the results.
                Assert.Equal("NÄCHSTE FRAGE", app.Find<Label>("lblContinue").Text);
                Continue(app);
                if (i == 0)
                    asked.Add(Qid(app));
            }
            Assert.Equal(new[] { "QiD: 201", "QiD: 202" }, asked.OrderBy(q => q));

            var result = Assert.IsType<PageResult>(app.Top);
            // The two questions score 65 + 0 = 65 of 200 points, which is 32.5 %, shown as 32 %.
            Assert.Equal("65 / 200", app.Find<Label>("lblPoints").Text);
            Assert.Equal("32 %", app.Find<Label>("lblPercentage").Text);
            // A solo game has no topic, so the label stays empty.
            Assert.Equal("", app.Find<Label>("lblTopic").Text);
            // QuestionPoints maps each question to its points; sorted by id, these are 201 → 65
            // and 202 → 0.
            Assert.Equal(new[] { 65.0, 0.0 }, result.QuestionPoints.OrderBy(q => q.Key.Id).Select(q => q.Value));

            // The row index comes from the key order of QuestionPoints, which the list is expected
            // to share. Tapping a row shows that question's text in an alert.
            int row = result.QuestionPoints.Keys.ToList().FindIndex(q => q.Id == 202);
            app.TapRow("lvQuestionAnswered", row);
            Assert.Equal("Was misst ein Amperemeter?", app.LastAlert.Message);

            // The back key returns to the page the game was started from.
            app.Navigation.PopAsync().Wait();
            Assert.IsType<PageModeSel>(app.Top);
        }

        [Fact]
        public void SoloQuizDrawsEveryQuestionOfTheProfessionOnce()
        {
            using var app = new AppSession().Start();
            Open(app, LargeProfession, "imgModSolo");
            // The loop ticks whatever is in row 1 and continues twice. Sorting the recorded ids
            // must give exactly 101 to 106, so no question repeats or is skipped.
            var asked = new System.Collections.Generic.List<string>();
            WaitForQuestion(app);
            while (app.Top is PageGame)
            {
                asked.Add(Qid(app));
                AppSession.Tap(app.Find<Image>("imgAw1"));
                Continue(app);
                Continue(app);
                // The next question may wait for its image, so each pass waits before reading its
                // id.
                WaitForQuestion(app);
            }
            Assert.Equal(new[] { 101, 102, 103, 104, 105, 106 }.Select(id => "QiD: " + id), asked.OrderBy(q => q));
        }

        [Fact]
        public void SoloQuizScoresTheFiveShownRowsOfAQuestionWithSixAnswers()
        {
            // The session is built without Start, so the server can be replaced before the app's
            // first sync.
            using var app = new AppSession();
            // Question 202 gets three more right answers: six in all, one more than the page has rows.
            var right = new[] { "Grün-Gelb", "Stromstärke", "Strom I", "Stromfluss", "Ampere" };
            app.StartServer(data =>
            {
                // Starting at index 2 skips the right answers of 201 and 202 already in the data.
                // The three added answers (ids 902 to 904) bring 202 from 3 answers to 6.
                for (int i = 2; i < right.Length; i++)
                    ((JArray)data["Answers"]).Add(new JObject { ["ID"] = 900 + i, ["Text"] = right[i], ["Correct"] = true, ["Qid"] = 202 });
            });
            app.Start();

            Open(app, SmallProfession, "imgModSolo");
            while (app.Top is PageGame)
            {
                // Only five rows exist, and every shown right answer is ticked. A full 200 / 200
                // shows that the unshown sixth answer costs no points.
                var shown = Enumerable.Range(1, 5).Select(n => app.Find<Label>("lblAw" + n).Text);
                foreach (string answer in shown.Where(right.Contains).ToList())
                    app.Tick(answer);
                Continue(app);
                Continue(app);
            }
            Assert.Equal("200 / 200", app.Find<Label>("lblPoints").Text);
        }

        static void OpenTopicGleichstrom(AppSession app)
        {
            // Main topics and topics are listed in sort order, and row 0 of each leads into the
            // first topic's game.
            Open(app, LargeProfession, "imgModTopics");
            Assert.Equal(new[] { "ELEKTROTECHNIK", "WERKSTOFFE" }, app.RowTexts("lvTopics", "lblProfName"));
            app.TapRow("lvTopics", 0);
            Assert.IsType<PageTopicSel>(app.Top);
            Assert.Equal(new[] { "GLEICHSTROM", "WECHSELSTROM" }, app.RowTexts("lvTopics", "lblProfName"));
            app.TapRow("lvTopics", 0);
            Assert.IsType<PageGame>(app.Top);
        }

        [Fact]
        public void TopicsAreLearnedInSortOrderAndResumedAfterARestart()
        {
            using var app = new AppSession().Start();
            OpenTopicGleichstrom(app);
            // A topic asks its four questions in sort order (102, 103, 101, ...) instead of
            // drawing them.
            Assert.Equal(("Frage 1/4", "QiD: 102"), (app.Top.Title, Qid(app)));
            Assert.Equal("Gleichstrom", app.Find<Label>("lblTopic").Text);
            // At the first question the back arrow stays put.
            app.TapToolbar("◄");
            Assert.Equal("Frage 1/4", app.Top.Title);
            app.TapToolbar("►");
            // Question 103 has an image to fetch, so the step is awaited.
            AppSession.WaitUntil(() => app.Top.Title == "Frage 2/4");
            Assert.Equal("QiD: 103", Qid(app));
            app.TapToolbar("►");
            Assert.Equal(("Frage 3/4", "QiD: 101"), (app.Top.Title, Qid(app)));

            // Leaving and reopening the topic resumes at 3/4 in the same run, and after app.Start
            // it still does.
            app.Navigation.PopAsync().Wait();
            app.TapRow("lvTopics", 0);
            Assert.Equal("Frage 3/4", app.Top.Title);

            app.Start();
            OpenTopicGleichstrom(app);
            Assert.Equal(("Frage 3/4", "QiD: 101"), (app.Top.Title, Qid(app)));

            // Past the last question the results name the topic.
            app.TapToolbar("►");
            app.TapToolbar("►");
            Assert.IsType<PageResult>(app.Top);
            Assert.Equal("Gleichstrom", app.Find<Label>("lblTopic").Text);
            app.Navigation.PopAsync().Wait();
            Assert.IsType<PageTopicSel>(app.Top);

            // A topic left at its last question starts over.
            app.TapRow("lvTopics", 0);
            Assert.Equal("Frage 1/4", app.Top.Title);
        }

        [Fact]
        public void QuestionImageIsFetchedOnceAndOpensLarge()
        {
            using var app = new AppSession().Start();
            OpenTopicGleichstrom(app);
            // Without the server the question shows without its image, and the failure is told.
            app.Server.Dispose();
            app.TapToolbar("►");
            AppSession.WaitUntil(() => app.Top.Title == "Frage 2/4");
            Assert.Equal("Fehler beim Laden der Daten vom Server", app.LastAlert.Title);
            Assert.Null(app.Find<Image>("imgImage").Source);

            // The new server listens on the same port, and its Calls list starts empty. Stepping
            // back and forward again fetches the image exactly once from it.
            app.StartServer();
            app.TapToolbar("◄");
            app.TapToolbar("►");
            AppSession.WaitUntil(() => app.Top.Title == "Frage 2/4");
            Assert.Equal("QiD: 103", Qid(app));
            Assert.Single(app.Server.Calls, c => c == "GetImg [[103]]");
            var image = Assert.IsType<StreamImageSource>(app.Find<Image>("imgImage").Source);

            AppSession.Tap(app.Find<Image>("imgImage"));
            var large = Assert.IsType<PageImage>(app.Top);
            Assert.Equal("Welches Schaltzeichen zeigt das Bild?", app.Find<Label>("lblQuestionText").Text);
            // The large page uses the same image source object, so opening it starts no second
            // fetch.
            Assert.Same(image, app.Find<Image>("imgImage").Source);
            AppSession.Tap(app.Find<Image>("imgImage"));
            Assert.IsType<PageGame>(app.Top);

            app.TapToolbar("◄");
            // Returning to question 103 uses the stored image: still only one GetImg call on this
            // server.
            app.TapToolbar("►");
            Assert.Single(app.Server.Calls, c => c.StartsWith("GetImg"));
        }

        [Fact]
        public void MenuRestartsTheGameWhileItIsOpen()
        {
            using var app = new AppSession().Start();
            OpenTopicGleichstrom(app);
            app.TapToolbar("►");
            AppSession.WaitUntil(() => app.Top.Title == "Frage 2/4");

            // The restart option resets the game to 1/4 and its first question.
            app.Menu("Von vorne beginnen");
            Assert.Equal(("Frage 1/4", "QiD: 102"), (app.Top.Title, Qid(app)));

            app.Navigation.PopAsync().Wait();
            // Once the game page is left, the menu no longer offers the restart option.
            app.TapToolbar("\x22ee");
            Assert.DoesNotContain("Von vorne beginnen", UserDialogs.Instance.OpenActionSheet.Options.Select(o => o.Text));
        }
    }
}
