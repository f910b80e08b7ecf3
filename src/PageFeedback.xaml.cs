/*
 * Collects a name, email and message, and sends them when the send image or label is tapped. The
 * message is checked first, then joined after the passed-in info text and sent through
 * Sync.SendFeedback together with a device and app description. After a confirmation the page pops
 * itself off the navigation stack.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ProfQuizMobileXF.Db;

namespace ProfQuizMobileXF
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PageFeedback : ContentPage
	{
		public string MyTitle => "Feedback senden";

		public PageFeedback(string FeedbackInfo)
		{
			InitializeComponent();
			// Binds the page to itself so that XAML bindings such as MyTitle resolve here.
			BindingContext = this;
			// FeedbackInfo must not be null, because Contains is called on it directly.
			lblNoteQuestion.IsVisible = FeedbackInfo.Contains("QiD=");

            var tgr = new TapGestureRecognizer();
			tgr.Tapped += async(sender, e) => 
            {
                // A message like "ok" (two characters) fails this check, so the user sees an alert
                // and focus returns to the field.
                if(this.txtMessage.Text == null || this.txtMessage.Text.Length < 5) {
                    await DisplayAlert("Nachricht fehlt", "Bitte gib eine Nachricht ein!", "OK");
                    this.txtMessage.Focus();
                    return;
                }

                lblSend.Text = "(sende Feedback...)";
                var wholeInfoText = FeedbackInfo + "\r\n" + this.txtMessage.Text;
                 
                await Sync.SendFeedback("os=" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Platform.ToString() + "-" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Version + " appV=" + AppSettings.AppVersion +
                    ",dev/mod=" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Model + ", devId=" + Plugin.DeviceInfo.CrossDeviceInfo.Current.Id,
                    this.txtName.Text, this.txtEmail.Text, wholeInfoText);
                await DisplayAlert("Feedback gesendet", "Dein Feedback wurde übermittelt! \r\nVIELEN DANK", "OK");
                await Navigation.PopAsync();
                return;
            };
            // The same recognizer is added to both the image and the label, so tapping either one
            // runs the send.
            this.imgSend.GestureRecognizers.Add(tgr);
            this.lblSend.GestureRecognizers.Add(tgr);
        }
        
	}
}
