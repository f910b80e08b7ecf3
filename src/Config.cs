/*
 * Central configuration for the Mech variant of the quiz app: titles and fixed limits, theme
 * colors and image names, the API address, and HTML for the about and help screens. Property
 * getters compute their result on every read, so they build fresh objects each time and pick up
 * the current values of the public static fields. VariantName links the two halves, because
 * TemplateName composes a resource key from it, and HtmlGameHelp embeds the Red and Green fields
 * through the HtmlColor extension.
 */
using System;
using Xamarin.Forms;
using Plugin.DeviceInfo;
using Plugin.DeviceInfo.Abstractions;


namespace ProfQuizMobileXF
{
    public static class Config
    {
        public const string AppTitle = "Mechatronik-Quiz";
        public const string AppIconAndroid = "@drawable/icon_mech";


        //>> Templates: Name
        public static object TemplateName
        {
            get
            {
                // Looks up the application resource named Template_ plus the variant, e.g.
                // Template_Mech for the current VariantName, so a resource under that key has to
                // be defined in the application resources.
                return Application.Current.Resources["Template_" + VariantName];
            }
        }

        //>> Templates: Margin
        public static Object LayoutMargin
        {
            get
            {
                // Only Android at version 15.0 or higher gets a margin, 78 at the top and 21 at
                // the bottom; every other platform and older Android versions get zero on all
                // sides.
                var os = CrossDeviceInfo.Current.Platform;

                if (os == Platform.Android && CrossDeviceInfo.Current.VersionNumber >= new Version(15,0))
                {
                    return new Thickness(0, 78, 0, 21);
                } 

                return new Thickness(0, 0, 0, 0);
            }
        }

        //>> API URL
        public static string ApiUrl
        {
            get
            {
                var url = "https://quizapi.example/Api/Api2.ashx?AuthCode=YOUR_AUTH_CODE";
                // The setting QUIZ_API_HOST (e.g. http://127.0.0.1:5080) replaces the scheme and
                // host; the path and AuthCode stay.
                var host = Environment.GetEnvironmentVariable("QUIZ_API_HOST");
                return string.IsNullOrEmpty(host) ? url : host.TrimEnd('/') + new Uri(url).PathAndQuery;
            }
        }

        public static int MaxProfessions
        {
            get {return 9; }
        }

        public static int RandomCount
        {
            get { return 25; }
        }

        //>> Info >>>>>>>>>>>>>>>>>>>>>>>>>
        public static HtmlWebViewSource HtmlAbout
        {
            get
            {
                // A new source is built on every read, so separate callers never share one
                // instance.
                HtmlWebViewSource hx = new HtmlWebViewSource();
                hx.Html = @"<html>
            <head> 
                <style type='text/css'> 
                  html, body { font-family: Arial, sans-serif;}
                </style>
                <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'>
            </head>
            <body>
                <h3>Impressum</h3>
                <p><b>Beispiel-Innung</b><br/>
                Musterstraße 1<br/>
                1000 MUSTERSTADT<br/>
                Telefon  <a href='tel:+4310000000'>+43 (0)1 000 00 00</a><br/>
                E - Mail <a href='mailto:info@quiz.example'>info@quiz.example</a><br/>
                Web <a href='http://www.quiz.example'>www.quiz.example</a></p>

                <h3>Entwicklung</h3>
                <p>EDV-Service<br />
                Max Mustermann<br />
                </p>
                <p><b>Inhaltliche und technische Fragen bzw.Probleme bitte über den Menüpunkt 'Feedback senden' übermitteln!</b></p>

                <h3>Copyright</h3>
                <p>&copy; 2014 - 2026 Beispiel-Innung</p>
            </body>
            </html>";
                
                return hx;
            }
        }

        public static WebViewSource HtmlGameHelp
        {
            get
            {
                HtmlWebViewSource hx = new HtmlWebViewSource();
                // Red and Green are converted when this getter runs, so the legend shows the
                // current values of those fields; with the defaults Red renders as
                // rgba(255,0,0,0.300).
                hx.Html = @"
            <html>
            <head> 
                <style type='text/css'> 
                  html, body { font-family: Arial, sans-serif;}
                </style>
                <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'>
            </head>
			<body>
			<h2>Bedeutung der Farben</h2>
			<ul>
				<li>ohne Farbe: Du hast die Antwort nicht ausgewählt und hättest dies auch nicht sollen. => <b>RICHTIG!</b></li>
				<li style='background-color: " + Green.HtmlColor() + @";'> Grün: Du hast die Antwort ausgewählt und hättest dies auch sollen. => RICHTIG!</li>
				<li style='background-color: " + Red.HtmlColor() + @";'>Rot: Du hast die Antwort ausgewählt und hättest dies aber nicht sollen. => FALSCH!</li>
				<li style='background-color: " + Red.HtmlColor() + @";'>Rot: Du hast die Antwort nicht ausgewählt und hättest dies aber sollen. => FALSCH!</li>
			</ul>
            <h2>Berechnung der Punkte</h2>
            <ul>
                <li>Für jede richtige Antwort (siehe oben) erhältst du:</li>
                    <ul>
                        <li>33,3 Punkte - bei 3 Antwortmöglichkeiten</li>
                        <li>25 Punkte - bei 4 Antwortmöglichkeiten</li>
                        <li>20 Punkte - bei 5 Antwortmöglichkeiten</li>
                    </ul>
                <li>Für jede falsche Antwort werden 10 Punkte abgezogen.</li>
                <li>Du kannst aber nur zwischen 0 und 100 Punkten pro Frage erreichen.</li>
            </ul>
            <p><i>Im Modus 'Lernen nach Themen' erfolgt die Punkteberechnung nur anhand der ersten Beantwortung der Frage. (Bei Verwendung der Vor- und Zurückfunktion)</i></p>
			</body>
            </html>
            ";

                return hx;
            }
        }
        
        // >>> Ab hier sind Variantenabhängige Einstellugnen Zusammengefasst >>>
        
        //>> Bilder fuer Button-Hintergrund
        public static String BtnProf_BgImage = "btnprof_mech.png";
        /// <summary>
        /// Both button background file names share the _mech suffix of the current variant and are
        /// plain fields, read wherever they are used.
        /// </summary>
        public static String BtnCmd_BgImage = "btncmd_mech.png";

        //>> Button-Bilder
        public static string BtnModSolo_Image = "btn_mod_solo.png";
        public static string BtnModOnline_Image = "btn_mod_online.png";
        public static string BtnModTopics_Image = "btn_mod_topics.png";

        //>> Hauptfarben
        public static Color MainColor = Color.FromRgb(102, 125, 131);

        //>> Schriftfarben
        public static Color FontColor = Color.Black;

        //>> Farbe ImagesTab & Logo-Hintergrund
        public static Color TitleBarColor = Color.FromRgb(102, 125, 131);
        
        //>> Farbe der Frage-Umrandung
        public static Color QuestionBgColor = Color.LightGray;

        //>> Farbe der Antwort-Umrandung
        public static Color AnswerBgColor = Color.White;

        //>> Auswertung
        public static Color Red = Color.FromRgba(1, 0, 0, 0.3);
        /// <summary>
        /// HtmlColor turns these channels of 0 and 1 into 0 and 255 and writes the alpha 0.3 as
        /// 0.300.
        /// </summary>
        public static Color Green = Color.FromRgba(0, 1, 0, 0.3);

        //>> Variantenname
        public static string VariantName = "Mech";
    }
}
