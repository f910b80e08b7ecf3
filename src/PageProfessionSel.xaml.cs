/*
 * Opens the local SQLite file in the personal folder and loads it on a background thread while a
 * loading dialog shows. That work creates or updates the tables, syncs with the server and then
 * fills the profession list on the main thread. Sync errors become alerts. An ApiException with
 * code 1003 empties the database, asks for an app update and pops navigation. Tapping a profession
 * opens mode selection with its id and the shared repo.
 */
using System;
using ProfQuizMobileXF.Db;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageProfessionSel : ContentPage
	{
        /// <summary>
        /// Created on the loading thread and passed on to each page opened from here. The list gets
        /// items only after it is set.
        /// </summary>
        private Repo repo;

        public string myTitle { get { return ("Willkommen zum Mechatronik-Quiz!"); } }
        public string ProfessionSel_WelcomeText { get { return ("Bitte wähle ein Modul!"); } }


        public PageProfessionSel()
        {

            InitializeComponent();

            BindingContext = this;


            string libraryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder 
            string path = System.IO.Path.Combine(libraryPath, @"ProfQuiz.db");

            // on démarre la séquence de chargement de la page dans un thread séparé

            new System.Threading.Thread(async () =>
            {

                var loadDial = Acr.UserDialogs.UserDialogs.Instance.Loading("Daten werden geladen....");

                // creation new connection to db
                this.repo = new Repo(
                                    new SQLite.SQLiteConnection(path));


                // creation tables in db if not exist
                repo.CreateAndUpdateTables();


                // remplissage de la bdd locale
                await LoadData(repo);


                //switch off loader and refresh page 

                Device.BeginInvokeOnMainThread(() =>
                {

                    // Touches the list view, so it is marshalled to the main thread.
                    this.lvProfessions.ItemsSource = repo.GetProfessions();
                });

                loadDial.Hide();
                // Read after the load, which is when the repo can report a schema update.
                if (repo.HadUpdate)
                {
                    Acr.UserDialogs.UserDialogs.Instance.Toast("DB updated");
                }
            }
            ).Start();

        }

        private async System.Threading.Tasks.Task LoadData(Repo rep)
        {

            try
            {
                await Sync.DoSync(rep);

            }
            catch (System.Exception ex)
            {
                // The exact type is compared, so a subclass of ApiException goes to the general
                // error branch.
                if (ex.GetType() == typeof(ProfQuizMobileXF.ApiException) && ((ApiException)ex).Code == 1003)
                {
                    rep.EmptyDb();

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.DisplayAlert("Aktualisierung", "Deine App ist nicht auf dem aktuellen Stand. Bitte aktualisiere sie im Store!", "OK");

                        // Pops to the root and then pops the root page as well.
                        await Navigation.PopToRootAsync();
                        await Navigation.PopAsync();

                    });

                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        await this.DisplayAlert("Fehler beim Laden der Daten vom Server", "Es ist ein Fehler beim Laden der Daten vom Server aufgetreten. " +
                            "Btte überprüfe deine Internetverbindung!" +
                            "\r\n****************\r\n"
                            + ex.Message + "\r\n" +
                             ex?.InnerException?.Message,
                            "OK"
                            );



                    });
                }



            }
        }


        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {

            // The cast expects every list item to be a Profession. Both fields are set after
            // PageModeSel's constructor has run.
            await Navigation.PushAsync(new PageModeSel() { profId = ((Models.Profession)e.Item).Id, repo = repo });

        }

        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            Label l = ((ViewCell)sender).FindByName<Label>("lbl2");
            l.TextColor = Config.MainColor;
            // Runs each time a cell appears. Upper-casing text that is already upper case changes
            // nothing.
            l.Text = l.Text.ToUpper();

        }
    }
}
