// Stand-in for the Android types that MainActivity and Resource.designer.cs use. Android itself
// can't run here: the host (example/ or a test) creates the activity and calls Create and Destroy
// as Android calls OnCreate and OnDestroy.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.App
{
    public class Activity
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>What Android does when it starts the activity.</summary>
        public void Create(Android.OS.Bundle savedInstanceState = null)
        {
            // Android gives each app a personal folder; here it is $HOME/Documents.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents"));
            OnCreate(savedInstanceState ?? new Android.OS.Bundle());
        }

        /// <summary>What Android does when the activity ends.</summary>
        public void Destroy()
        {
            OnDestroy();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}
