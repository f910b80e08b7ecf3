/*
 * Starts the app with no quiz server and checks what shows anyway: the profession page inside its
 * control template, an empty list and a load error alert. It also checks that the template's
 * columns follow the page width, and that App refuses to be constructed under another variant
 * name.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace ProfQuizMobileXF.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartWithoutServerShowsProfessionPageInTemplateAndLoadError()
        {
            using var app = new AppSession(withServer: false).Start();

            var page = Assert.IsType<PageProfessionSel>(app.Top);
            Assert.Equal("Willkommen zum Mechatronik-Quiz!", page.Title);
            Assert.Same(Application.Current.Resources["Template_Mech"], page.FindByName<ContentView>("contentView").ControlTemplate);
            Assert.Equal("Fehler beim Laden der Daten vom Server", app.LastAlert.Title);
            Assert.Empty(page.FindByName<ListView>("lvProfessions").ItemsSource.Cast<object>());
        }

        [Fact]
        public void TemplateColumnsFollowThePageWidth()
        {
            using var app = new AppSession(withServer: false).Start();
            var view = app.Find<ContentView>("contentView");
            var grid = (Grid)((IElementController)view).LogicalChildren.Single();
            var presenter = grid.Children.OfType<ContentPresenter>().Single();

            // Each tuple is page width, content left edge and content width. At 400 the content
            // fills the page; at 700 it gets 500 with 100 on each side, and at 900 it gets 650
            // with 125 on each side.
            foreach (var (width, left, middle) in new[] { (400.0, 0.0, 400.0), (700.0, 100.0, 500.0), (900.0, 125.0, 650.0) })
            {
                app.Top.Layout(new Rectangle(0, 0, width, 800));
                Assert.Equal((left, middle), (presenter.X, presenter.Width));
            }
            // The stand-in device runs Android 15, which gets the top and bottom insets.
            Assert.Equal(new Thickness(0, 78, 0, 21), grid.Margin);
        }

        [Fact]
        public void AppOfAnotherVariantRefusesToStart()
        {
            using var app = new AppSession(withServer: false).Start();
            // Config.VariantName is static and shared by the tests in this process, so it is set
            // back in finally even when the assertion fails.
            Config.VariantName = "Elektro";
            try
            {
                Assert.Throws<BadImageFormatException>(() => new App());
            }
            finally
            {
                Config.VariantName = "Mech";
            }
        }
    }
}
