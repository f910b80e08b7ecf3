using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF {
// Learn more about making custom code visible in the Xamarin.Forms previewer
// by visiting https://aka.ms/xamarinforms-previewer
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PageGameHelp : ContentPage
{
    public PageGameHelp()
    {
        InitializeComponent();
    }

    protected override void OnAppearing() {
        base.OnAppearing();
        // Reassigned on every appearance, not once in the constructor, so each visit reloads it.
        wwGameHelp.Source = Config.HtmlGameHelp;
    }
    }
}
