/*
 * Android launcher activity that starts the Forms app. It first sets up dialogs and Sentry error
 * reporting and routes unhandled Android exceptions to Sentry. OnDestroy removes that hook and
 * disposes the Sentry handle.
 */
using ProfQuizMobileXF.Db;
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Acr.UserDialogs;
using Sentry;

namespace ProfQuizMobileXF.Droid
{
    /// <summary>
    /// Rotation and screen-size changes are declared handled, so Android does not recreate the
    /// activity on them.
    /// </summary>
    [Activity(Label = Config.AppTitle, Icon = Config.AppIconAndroid,  MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsApplicationActivity
    {
        IDisposable _sentry;
        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance.
        /// </summary>
        EventHandler<RaiseThrowableEventArgs> _reportException;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            UserDialogs.Init(this);
            _sentry = SentrySdk.Init("https://YOUR_PUBLIC_KEY@o0.ingest.sentry.io/0");
            // Unhandled Java-side exceptions are reported to Sentry as well, until OnDestroy.
            _reportException = (s, e) => SentrySdk.CaptureException(e.Exception);
            AndroidEnvironment.UnhandledExceptionRaiser += _reportException;

            Forms.Init(this, bundle);
            // Registers a factory that returns this activity; this runs after Forms.Init.
            UserDialogs.Init(() => this);
            LoadApplication(new App());
        }

        protected override void OnDestroy()
        { 
            AndroidEnvironment.UnhandledExceptionRaiser -= _reportException;
            // Null-conditional, since OnDestroy may run without OnCreate having set the handle.
            _sentry?.Dispose();
            base.OnDestroy();
        }
    }
}
