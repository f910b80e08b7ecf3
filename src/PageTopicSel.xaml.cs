using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;

namespace ProfQuizMobileXF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageTopicSel : ContentPage
    {
        private int profId;
        private Repo repo;
        // The labels already drawn smaller on iOS, so a reappearing cell is not shrunk again.
        private HashSet<Label> iOsSizeSmallered = new HashSet<Label>();
        
        public PageTopicSel(Repo repo, int profId, int MainTopId)
        {
            InitializeComponent();
            BindingContext = this;
            this.profId = profId;
            this.repo = repo;
            // Topics are filtered to one main subject and sorted by title before display.
            lvTopics.ItemsSource = repo.getTopicsForProfession(profId).Where(t => t.MainTopic_ID == MainTopId).OrderBy(t => t.Title);
        }

        public string MyTitle
        {
            get { return "Lernen nach Themen"; }
        }

        async void lvTopics_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items are always Topic objects from the ItemsSource above.
            int TopicId = ((Topic)e.Item).Id;
            await Navigation.PushAsync(new PageGame(repo, QuizMode.TopicWithResults, profId, TopicId));
        }

        void ViewCell_Appearing(object sender, EventArgs e)
        {
            //Bound das VieCell-Sender in das Label-Objekt
            Label lProfName = ((ViewCell)sender).FindByName<Label>("lblProfName");
            lProfName.TextColor = Config.MainColor;
            // Overwriting Text replaces the bound value with an uppercased copy; a later rebinding
            // of this recycled cell restores the original title before the next Appearing.
            lProfName.Text = lProfName.Text.ToUpper();
            // On iOS the title is drawn 4 points smaller than the XAML size, once per label, so a
            // reappearing cell keeps its size.
            if (Device.RuntimePlatform == "iOS" && iOsSizeSmallered.Add(lProfName)) lProfName.FontSize -= 4;
        }
    }
}
