/*
 * Displays a given image together with a question's text on its own page, and tapping the image
 * pops this page off the navigation stack.
 */
using ProfQuizMobileXF.Db;
using ProfQuizMobileXF.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProfQuizMobileXF {
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageImage : ContentPage {

        
        public PageImage(Repo repo, ImageSource imgSource, Question question) {

            // Must run first, because it creates imgImage and lblQuestionText from the XAML.
            this.InitializeComponent();

            this.imgImage.Source = imgSource;

            lblQuestionText.Text = question.Text;

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                await this.Navigation.PopAsync();
            };
            // Only the image carries this recognizer, so taps elsewhere on the page do nothing.
            this.imgImage.GestureRecognizers.Add(tapGestureRecognizer);

        }
    }
}
