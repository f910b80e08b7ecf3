/*
 * Lists opponents for an online quiz found by a server search and starts a game against the tapped
 * one. The constructor stores the repository, prof id and first player's id, then loads the list.
 * Each change of the search box reloads it through LoadUsers, which queries Sync.Game_FindUser and
 * replaces the list's items. Tapping an item opens a PageGame in RandomOnline mode with both
 * player ids set.
 */
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageGameUserSel : ContentPage
    {
        int gameUserId1;
        int profId;
        Repo repo;
        List<GameUser> GameUsers;

        public string MyTitle
        {
            get { return "Neues Online-Quiz"; }
        }

        public PageGameUserSel(Repo repo, int profId, int gameUserId1)
        {
            InitializeComponent();
            // Binding to the page itself lets the XAML read MyTitle.
            BindingContext = this;
            this.repo = repo;
            this.profId = profId;
            this.gameUserId1 = gameUserId1;
            LoadUsers();
        }

        private async void lvGameUser_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped user's ID becomes the second player, and the page's own user is the
            // first.
            var page = new PageGame(repo, QuizMode.RandomOnline, profId, -1)
            {
                gameUserId1 = this.gameUserId1,
                gameUserId2 = ((GameUser)e.Item).ID
            };
            await Navigation.PushAsync(page);
        }

        private void txtUserSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            LoadUsers();
        }

        /// <summary>
        /// Runs on page creation and on every keystroke, with no cancellation; a search whose text
        /// has changed meanwhile is dropped, so an earlier slower search can't overwrite a newer list.
        /// </summary>
        private async void LoadUsers()
        {
            // Null text counts as empty here and in the later check, so the first load is not
            // treated as stale.
            string search = txtUserSearch.Text ?? "";
            List<GameUser> users;
            try
            {
                users = await Sync.Game_FindUser(gameUserId1, search);
            }
            catch (Exception ex)
            {
                // The list keeps its previous items after a failed search.
                await DisplayAlert("Fehler beim Laden der Daten vom Server", ex.Message, "OK");
                return;
            }
            if (search != (txtUserSearch.Text ?? ""))
                return;
            GameUsers = users;
            lvGameUser.ItemsSource = GameUsers;
        }

        /// <summary>
        /// Each cell's BoxView named bvItem takes Config.MainColor as it appears.
        /// </summary>
        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            ((BoxView)((ViewCell)(sender)).FindByName("bvItem")).BackgroundColor = Config.MainColor;
        }
    }
}
