/*
 * Drives the app's menu through AppSession and checks where the three options it offers on the
 * start page lead: the feedback form, the scoring help and the about page. Each test starts its
 * own session, opens the menu by its toolbar item, then reads back the page on top, its named
 * views, the last alert and what the quiz server received. The feedback test also checks
 * navigation order, because a sent message returns to the screen the menu was opened from.
 */
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xunit;

namespace ProfQuizMobileXF.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Only the message box is filled before the send image is tapped; name and email keep
        /// whatever the caller set before.
        /// </summary>
        static void SendFeedback(AppSession app, string message)
        {
            app.Find<Editor>("txtMessage").Text = message;
            AppSession.Tap(app.Find<Image>("imgSend"));
        }

        [Fact]
        public void MenuOffersFeedbackHelpAndAbout()
        {
            using var app = new AppSession().Start();
            app.TapToolbar("\x22ee");
            Assert.Equal(new[] { "Feedback senden", "Hilfe zur Antworten-Auswertung", "Info / Über" },
                UserDialogs.Instance.OpenActionSheet.Options.Select(o => o.Text));
            // Choosing the cancel text closes the sheet without navigating, so the profession page
            // stays on top.
            UserDialogs.Instance.ChooseAction("Abbrechen");
            Assert.IsType<PageProfessionSel>(app.Top);
        }

        [Fact]
        public void FeedbackNamesTheScreenAndQuestionAndNeedsAMessage()
        {
            using var app = new AppSession().Start();
            // Profession row 1, topic mode, a main topic and a topic lead into a game, so the form
            // is opened over a question and shows the question note.
            app.TapRow("lvProfessions", 1);
            AppSession.Tap(app.Find<Image>("imgModTopics"));
            app.TapRow("lvTopics", 0);
            app.TapRow("lvTopics", 0);
            app.Menu("Feedback senden");
            Assert.IsType<PageFeedback>(app.Top);
            Assert.True(app.Find<Label>("lblNoteQuestion").IsVisible);

            // This first send has a three-letter message and no name or email. It is refused with
            // an alert, and nothing reaches the server.
            SendFeedback(app, "abc");
            Assert.Equal("Nachricht fehlt", app.LastAlert.Title);
            Assert.Empty(app.Server.Feedback);

            app.Find<Entry>("txtName").Text = "Max";
            app.Find<Entry>("txtEmail").Text = "max@quiz.example";
            SendFeedback(app, "Frage unklar");
            AppSession.WaitUntil(() => app.Top is PageGame);
            // Server.Feedback holds one entry per send. Here sent[0] is the device line, and the
            // rest are name, email and the message, which is prefixed with the screen type and the
            // question id.
            var sent = app.Server.Feedback.Single().Select(v => (string)v).ToArray();
            Assert.Equal("os=Android-15 appV=" + AppSettings.AppVersion + ",dev/mod=Headless stand-in, devId="
                + Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, sent[0]);
            Assert.Equal(new[] { "Max", "max@quiz.example", "(Screen=ProfQuizMobileXF.PageGame, QiD=102)\r\nFrage unklar" }, sent.Skip(1));
            Assert.Equal("Feedback gesendet", app.LastAlert.Title);
            Assert.IsType<PageGame>(app.Top);

            // Sending from the topic page, not a game, hides the question note and leaves the QiD
            // part out of the prefix.
            app.Navigation.PopAsync().Wait();
            app.Menu("Feedback senden");
            Assert.False(app.Find<Label>("lblNoteQuestion").IsVisible);
            SendFeedback(app, "Danke für das Quiz");
            AppSession.WaitUntil(() => app.Top is PageTopicSel);
            Assert.EndsWith("(Screen=ProfQuizMobileXF.PageTopicSel)\r\nDanke für das Quiz", (string)app.Server.Feedback.Last()[3]);
        }

        [Fact]
        public void HelpShowsTheScoringRulesInTheEvaluationColours()
        {
            using var app = new AppSession().Start();
            app.Menu("Hilfe zur Antworten-Auswertung");
            Assert.IsType<PageGameHelp>(app.Top);
            string html = ((HtmlWebViewSource)app.Find<WebView>("wwGameHelp").Source).Html;
            // The help HTML is compared as text, so these colour rules must appear in exactly this
            // rgba spelling.
            Assert.Contains("background-color: rgba(0,255,0,0.300);", html);
            Assert.Contains("background-color: rgba(255,0,0,0.300);", html);
            // The same rules as the scoring: 100 points shared by the answers, 10 off for each wrong one.
            Assert.Contains("<li>25 Punkte - bei 4 Antwortmöglichkeiten</li>", html);
            // With five answers, 100 / 5 = 20 points each; with four, 25.
            Assert.Contains("<li>20 Punkte - bei 5 Antwortmöglichkeiten</li>", html);
            Assert.Contains("Für jede falsche Antwort werden 10 Punkte abgezogen.", html);
        }

        [Fact]
        public void AboutShowsAppAndVersionAndOnlyOnce()
        {
            using var app = new AppSession().Start();
            app.Menu("Info / Über");
            Assert.IsType<PageAbout>(app.Top);
            Assert.Equal("Mechatronik-Quiz", app.Find<Label>("lblAppName").Text);
            Assert.Equal("1.0.0", app.Find<Label>("lblAppVersion").Text);
            Assert.Contains("<h3>Impressum</h3>", ((HtmlWebViewSource)app.Find<WebView>("wwAbout").Source).Html);

            // Opening About while it is already on top shows an alert instead of pushing a second
            // copy: the stack holds the start page and About, two pages.
            app.Menu("Info / Über");
            Assert.Equal("Schon da", app.LastAlert.Title);
            Assert.Equal(2, app.Navigation.Navigation.NavigationStack.Count);
        }
    }
}
