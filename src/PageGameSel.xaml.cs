/*
 * Shows the online quiz games the own player takes part in and opens one of them, or starts a new
 * one. Every time the page appears, the list is reloaded through Sync for the profile and player
 * id given to the constructor. Tapping a game opens PageGame in online random mode for that game
 * id; the new-game image or label opens PageGameUserSel.
 */
using ProfQuizMobileXF.Models;
using ProfQuizMobileXF.Db;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;

namespace ProfQuizMobileXF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageGameSel : ContentPage
    {
        public string MyTitle { get { return "Online-Quiz"; } }

        Repo repo;

        int profId;
        int gameUserId1 = -1;    // userid des eigenen Spieler

        List<Game> Games = new List<Game>();

        public PageGameSel(Repo repo, int profId, int gameUserId1)
        {
            InitializeComponent();
            BindingContext = this;
            this.repo = repo;
            this.profId = profId;
            this.gameUserId1 = gameUserId1;

            // One recognizer serves both the image and the label, so either tap opens the player
            // selection.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                PageGameUserSel pageGameUserSel = new PageGameUserSel(repo, profId, gameUserId1);
                await Navigation.PushAsync(pageGameUserSel);
            };
            imgNewGame.GestureRecognizers.Add(tapGestureRecognizer);
            lblNewGame.GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloading here means the list is current again after returning from a game or a
            // new-game setup.
            FillList();
        }

        async void lvGames_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var game = (Game)e.Item;

            PageGame pageGame = new PageGame(repo, QuizMode.RandomOnline, profId, -1)
            {
                gameUserId1 = gameUserId1,
                gameUserId2 = -2,       // Spieler kommen erst später dazu.
                gameId = game.ID
            };
            await Navigation.PushAsync(pageGame);
        }

        /// <summary>
        /// Being async void, OnAppearing returns before the list is filled.
        /// </summary>
        async void FillList()
        {
            // rufe GetGames auf wo meine userId beteiligt ist.
            Games = new List<Game>();
            Games = await Sync.Game_GetGames(profId, gameUserId1, false);
            lvGames.ItemsSource = Games;
        }

        void ViewCell_Appearing(object sender, EventArgs e)
        {
            ViewCell viewCell = (ViewCell)sender;
            // The cell template must contain a BoxView named bvItem for this colouring to apply.
            BoxView bvDivider = (viewCell.FindByName("bvItem") as BoxView);
            bvDivider.BackgroundColor = Config.MainColor;
        }
    }
}
