/*
 * Typed settings kept in Application.Current.Properties: public properties and methods map fixed
 * or composed keys onto two generic helpers, one reading with a default and one writing then
 * saving. Application.Current must exist before any member is used, because each helper reaches it
 * directly.
 */
using System.Reflection;
using Xamarin.Forms;

namespace ProfQuizMobileXF
{
    public static class AppSettings
    {

        public static string MyProperty
        {
            get { return GetSetting<string>("MyProperty", ""); }
            set { SetSetting<string>("MyProperty", value); }
        }

        public static string OnlineQ_UserName
        {
            get { return GetSetting<string>("OnlineQ_UserName", ""); }
            set { SetSetting<string>("OnlineQ_UserName", value); }
        }

        // >> Zuletzt Angezeigte Frage Index
        public static int LastQuestionIndex_Get(int profId, int topId)
        {
            // Each profession and topic pair gets its own key, e.g. profId 3 and topId 7 give
            // lastQuestionIndex_pr3_to7; an unseen pair yields 0.
            return GetSetting<int>("lastQuestionIndex_pr" + profId + "_to" + topId, 0);
        }

        public static void LastQuestionIndex_Set(int profId, int topId, int QuestionIndex)
        {
            SetSetting<int>("lastQuestionIndex_pr" + profId + "_to" + topId, QuestionIndex);
        }
        
        public static string LastAppVersion
        {
            get { return GetSetting<string>("LastAppVersion", ""); }
            set { SetSetting<string>("LastAppVersion", value); }
        }

        // >> Helper >>
        private static T GetSetting<T>(string KeyName, T DefaultValue)
        {
            if (Application.Current.Properties.ContainsKey(KeyName))
            {
                // The stored object is cast directly, so a value saved under another type makes
                // this throw InvalidCastException.
                return (T)Application.Current.Properties[KeyName];
            }
            else
            {
                return DefaultValue;
            }
        }

        private static void SetSetting<T>(string KeyName, T Value)
        {
            Application.Current.Properties[KeyName] = Value;
            // Saving is started but not awaited, so the call returns before the properties reach
            // storage.
            Application.Current.SavePropertiesAsync();
        }

        public static string AppVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }
    }
}
