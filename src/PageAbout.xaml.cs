/*
 * Shows an about page: the app title and version are set once when the page is built, and the
 * about HTML is loaded into the web view each time the page appears.
 */
namespace ProfQuizMobileXF
{
    using Acr.UserDialogs;
    using Newtonsoft.Json;
    using Plugin.DeviceInfo;
    using Sentry;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageAbout : ContentPage
    {

        public PageAbout()
        {
            InitializeComponent();

            // This must follow InitializeComponent, because the XAML-named labels are null until
            // it runs.
            lblAppName.Text = Config.AppTitle;
            lblAppVersion.Text = AppSettings.AppVersion;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is set here rather than in the constructor, so the web view source is assigned
            // again on every appearance.
            wwAbout.Source = Config.HtmlAbout;

        }
    }
}
