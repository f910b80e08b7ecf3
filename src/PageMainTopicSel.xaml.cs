/*
 * Lists a profession's main topics sorted by title, opens a topic selection page for the tapped
 * topic, and restyles each list cell as it appears. The constructor binds the page to itself and
 * fills the list from the repo, and the tap handler passes the same repo and profession id on with
 * the tapped topic's id.
 */
namespace ProfQuizMobileXF {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ProfQuizMobileXF.Db;
    using ProfQuizMobileXF.Models;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageMainTopicSel : ContentPage {
        
        /// <summary>
        /// Profession whose topics are shown; handed on unchanged to the next page.
        /// </summary>
        private int profId;
        
        private Repo repo;
        
        // The labels already drawn smaller on iOS, so a reappearing cell is not shrunk again.
        private HashSet<Label> iOsSizeSmallered = new HashSet<Label>();
        
        public string MyTitle {
            get {
                return "Lernen nach Themen";
            }
        }
        
        public PageMainTopicSel(Repo repo, int profId) {
            this.InitializeComponent();
            // Binding to the page itself lets the XAML read MyTitle.
            this.BindingContext = this;
            this.profId = profId;
            this.repo = repo;
            this.lvTopics.ItemsSource = repo.getMainTopicsForProfession(profId).OrderBy(t => t.Title);
        }
        
        private async void lvTopics_ItemTapped(object sender, ItemTappedEventArgs e) {
            // The cast holds because the ItemsSource set in the constructor contains only
            // MainTopic items.
            int topicId = ((MainTopic)e.Item).Id;
            await this.Navigation.PushAsync(new PageTopicSel(repo, profId, topicId));
        }
        
        private void ViewCell_Appearing(object sender, EventArgs e) {
            Label lblProfName = ((ViewCell)sender).FindByName<Label>("lblProfName");
            lblProfName.TextColor = Config.MainColor;
            // Runs again each time a cell reappears, but uppercasing text that is already
            // uppercase changes nothing.
            lblProfName.Text = lblProfName.Text.ToUpper();
            if ((Device.RuntimePlatform == Device.iOS) && iOsSizeSmallered.Add(lblProfName)) {
                // On iOS the title is drawn 4 points smaller than the XAML size, once per label.
                lblProfName.FontSize -= 4;
            }
        }
    }
}
