// Does Android's part: starts MainActivity, waits until the profession list is filled or an
// alert shows, prints the first screen and ends the activity.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Acr.UserDialogs;
using ProfQuizMobileXF.Droid;
using ProfQuizMobileXF.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var activity = new MainActivity();
activity.Create();

var page = (ContentPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
var list = page.FindByName<ListView>("lvProfessions");
var clock = Stopwatch.StartNew();
while (clock.Elapsed < TimeSpan.FromSeconds(60)
    && (UserDialogs.Instance.LastLoading == null || UserDialogs.Instance.LastLoading.IsShowing))
{
    Thread.Sleep(50);
}

Console.WriteLine();
Console.WriteLine("== " + page.Title + " ==");
foreach (Profession profession in (list.ItemsSource ?? Array.Empty<Profession>()).Cast<Profession>())
{
    Console.WriteLine("  " + profession.Title1 + " - " + profession.Title2);
}
foreach (var alert in HeadlessRenderer.Alerts)
{
    Console.WriteLine("Alert: " + alert.Title);
    Console.WriteLine(alert.Message);
}

activity.Destroy();
