/*
 * Shows a quiz result: the constructor fills labels with the points, a whole-number percentage
 * and, in some cases, the topic title, and lists each answered question with its points. In
 * RandomOnline mode, each time the page appears it sends the percentage to the server. The gameId
 * value decides whether a new game is created from the two user ids or a result is added to an
 * existing game. These public fields must therefore be set before the page is shown.
 */
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageResult : ContentPage
    {
        private QuizMode mode;
        private int profId;
        private Topic topic;
        /// <summary>
        /// Computed once in the constructor and read later by OnAppearing. With the parameterless
        /// constructor it stays 0.
        /// </summary>
        private double Percentage;
        public Dictionary<Question, double> QuestionPoints;
        /// <summary>
        /// Any value of zero or below, including this default, takes the new-game path in
        /// SaveOnlineData.
        /// </summary>
        public int gameId = -1;   // set when the game already exists
        public int gameUserId1 = -1; // used when a new game has to be created
        public int gameUserId2 = -1;

		public PageResult ()
		{
			InitializeComponent ();
		}
		
        public PageResult(Repo repo, int topId, int profId, QuizMode mode, double PossiblePoints, double TotalPoints, Dictionary<Question, double> QuestionPoints)
        {
            InitializeComponent();
            BindingContext = this;
            this.profId = profId;
            this.mode = mode;
            // The title is loaded only for a positive id in TopicWithResults mode; otherwise topic
            // stays null.
            if ((topId > 0) && (mode == QuizMode.TopicWithResults))
            {
                topic = repo.getTopic(topId);
                lblTopic.Text = topic.Title;
            }
            else
                lblTopic.Text = "";
            lblPoints.Text = Math.Round(TotalPoints, 0) + " / " + PossiblePoints;
            // For example, 7.4 of 12 points gives 740 / 12 = 61.67, shown as 62 %, while the label
            // above reads "7 / 12".
            Percentage = Math.Round((TotalPoints * 100) / PossiblePoints, 0);
            lblPercentage.Text = Percentage.ToString("0") + " %";
            this.QuestionPoints = QuestionPoints;
            // Binding the dictionary makes each list item a KeyValuePair<Question, double>, which
            // the tap handler relies on.
            lvQuestionAnswered.ItemsSource = QuestionPoints;
            return;
        }

        public string MyTitle
        {
            get => "Dein Ergebnis";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (mode == QuizMode.RandomOnline)
            {
                SaveOnlineData(Percentage);
            }
        }

        protected async override void OnDisappearing()
        {
            if (Device.RuntimePlatform == Device.Android) // Android immer "zurück", sonst kommt man nicht auf die Topic-Page
            {
                await ((NavigationPage)Application.Current.MainPage).PopAsync();
            }
            base.OnDisappearing();
        }

        private async void SaveOnlineData(double percentage)
        {
            try
            {
                if (gameId <= 0) // a new game has to be created
                {
                    // The rounded percentage is sent as a short, so 62.0 becomes 62.
                    await Db.Sync.Game_SaveGame1(gameUserId1, gameUserId2, profId, (short)Math.Round(percentage));
                }
                else // game already exists
                {
                    await Db.Sync.Game_SaveResult2(gameId, (short)Math.Round(percentage));
                }
            }
            catch (Exception ex)
            {
                // A result the server did not take is told, so it is not taken for saved.
                await DisplayAlert("Fehler beim Speichern", "Dein Ergebnis konnte nicht an den Server übermittelt werden.\r\n" + ex.Message, "OK");
            }
        }

        private void lvQuestionAnswered_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This cast matches the KeyValuePair items produced by the dictionary bound in the
            // constructor.
            var item = (KeyValuePair<Question, Double>)e.Item;
            Question question = item.Key;
            DisplayAlert("Frage (QiD=" + question.Id + ")", question.Text, "Zurück");
            return;
        }
    }
}
