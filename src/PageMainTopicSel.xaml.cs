namespace ProfQuizMobileXF {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PageMainTopicSel : global::Xamarin.Forms.ContentPage {
        
        private int profId;
        
        private ProfQuizMobileXF.Db.Repo repo;
        
        // The labels already drawn smaller on iOS, so a reappearing cell is not shrunk again.
        private HashSet<global::Xamarin.Forms.Label> iOsSizeSmallered = new HashSet<global::Xamarin.Forms.Label>();
        
        public string MyTitle {
            get {
                return "Lernen nach Themen";
            }
        }
        
        public PageMainTopicSel(ProfQuizMobileXF.Db.Repo repo, int profId) {
            this.InitializeComponent();
            // The page binds to itself so the XAML Title binding reads MyTitle.
            this.BindingContext = this;
            this.profId = profId;
            this.repo = repo;
            // Sorted by Title in the order of the default string comparer; the query is handed
            // over unevaluated, so the list enumerates it.
            this.lvTopics.ItemsSource = repo.getMainTopicsForProfession(profId).OrderBy(t => t.Title);
        }
        
        private async void lvTopics_ItemTapped(object sender, global::Xamarin.Forms.ItemTappedEventArgs e) {
            // e.Item is the tapped row, which is always a MainTopic because ItemsSource holds only
            // MainTopics.
            int topicId = ((ProfQuizMobileXF.Models.MainTopic)e.Item).Id;
            await this.Navigation.PushAsync(new PageTopicSel(repo, profId, topicId));
        }
        
        private void ViewCell_Appearing(object sender, System.EventArgs e) {
            // Each cell has its own name scope, so the label is looked up within the cell that
            // fired, not the page.
            global::Xamarin.Forms.Label lblProfName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.ViewCell)sender, "lblProfName");
            lblProfName.TextColor = Config.MainColor;
            lblProfName.Text = lblProfName.Text.ToUpper();
            if ((global::Xamarin.Forms.Device.RuntimePlatform == global::Xamarin.Forms.Device.iOS) && iOsSizeSmallered.Add(lblProfName)) {
                // On iOS the title is drawn 4 points smaller than the XAML size, once per label.
                lblProfName.FontSize -= 4;
            }
        }
    }
}
