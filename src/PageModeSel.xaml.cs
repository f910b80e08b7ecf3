/*
 * Lets the user pick one of three quiz modes by tapping images, and each tap opens a different
 * page that gets the repo and profession id. The caller sets both of those after construction.
 * Solo and topic modes navigate at once. Online mode first needs a user name: it prompts for one
 * when none is stored, checks its length, registers it with the server and then opens game
 * selection. If the server rejects the name, the prompt reopens. A name that is too short only
 * shows an alert.
 */
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageModeSel : ContentPage
    {

        /// <summary>
        /// Public so the creating page can set it in an object initializer after the constructor
        /// has run, which is why the tap handlers read it only when a tap happens.
        /// </summary>
        public int profId;
        public Repo repo;
        /// <summary>
        /// The page is its own binding context, so these fixed texts are reached as properties.
        /// </summary>
        public string MyTitle { get { return ("Modus wählen"); } }
        public string TextSolo { get { return ("Du beantwortest ein paar zufällige Fragen und erfährtst nach jeder die Lösung und am Schluss das Ergebnis."); } }
        public string TextOnline { get { return ("Du beantwortest ein paar zufällige Fragen und das Ergebnis wird mit dem Gegner vergleichen."); } }
        public string TextTopics { get { return ("Die Fragen erscheinen der Reihe nach zu einem bestimmen Thema. Du erfährst nach jeder Frage, die Lösung."); } }

        /// <summary>
        /// Carries the name from the stored setting or the prompt result into checkUserName.
        /// </summary>
        private string userName;

        public PageModeSel()
        {
            InitializeComponent();
            BindingContext = this;


            imgModSolo.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((o) =>
                {

                    Console.WriteLine("SelectedMode= Solo");

                    Navigation.PushAsync(new PageGame(repo, QuizMode.RandomWithResults, this.profId, -1));
                })
            });

            imgModOnline.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((o) =>
                {

                    Console.WriteLine("SelectedMode= Online");

                    userName = AppSettings.OnlineQ_UserName;
                    // An empty stored name leads to the prompt. A stored name is still checked
                    // with the server each time online mode is chosen.
                    if (userName == "")
                    {
                        showUserNameDialog();

                    }
                    else
                    {

                        checkUserName();
                    }

                })
            });

            imgModTopics.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((o) =>
                {

                    Console.WriteLine("SelectedMode= Topic");


                    Navigation.PushAsync(new PageMainTopicSel(this.repo, profId));
                })
            });





        }

        private void showUserNameDialog()
        {
            // The prompt cannot be cancelled, so OK is the only way on, and its value always goes
            // to checkUserName.
            Acr.UserDialogs.UserDialogs.Instance.Prompt(new Acr.UserDialogs.PromptConfig
            {
                Title = "Bitte wähle einen Benutzernamen, mit dem dich andere Spieler finden können.",
                OkText = "OK",
                IsCancellable = false,
                OnAction = result =>
                {
                    userName = result.Value;
                    checkUserName();
                }
            });
        }

        private async void checkUserName()
        {

            // For example, "Max" (3 characters) gets only the alert, and the user must tap online
            // again. A stored name has already passed this check, because it is saved only after
            // success.
            if (userName.Length < 4)
            {
                await this.DisplayAlert("Benutzername zu kurz", "Der Benutzername muss mind. 4 Zeichen lang sein", "OK");

            }
            else
            {
                int userId = await Sync.Game_SetUserName(Plugin.DeviceInfo.CrossDeviceInfo.Current.Id, userName);

                // -1 marks a rejected name, and the prompt reopens so another name can be tried.
                if (userId == -1)
                {
                    await this.DisplayAlert("Benutzername ungültig", "Der Benutzername ist ungültig oder wird bereits verwendet.", "OK");

                    showUserNameDialog();
                }
                else
                {
                    // Stored only after the server accepts it, so later taps skip the prompt.
                    AppSettings.OnlineQ_UserName = userName;


                    await Navigation.PushAsync(new PageGameSel(repo, profId, userId));
                }
            }
        }
    }
}
