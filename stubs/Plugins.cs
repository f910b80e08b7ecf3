// Stand-ins for the plug-in no registry serves here (Xam.Plugin.DeviceInfo) and
// for Xamarin.Essentials' AppInfo, whose portable build throws. Only the members the app calls.
using System;
using System.IO;
using System.Xml.Linq;

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform
    {
        Unknown,
        Android,
        iOS,
    }
}

namespace Plugin.DeviceInfo
{
    public class DeviceInfoImplementation
    {
        public Abstractions.Platform Platform => Abstractions.Platform.Android;
        public string Version => "15";
        public Version VersionNumber => new Version(Version + ".0");
        public string Model => "Headless stand-in";

        /// <summary>A device id that stays the same across starts: kept in the personal folder.</summary>
        public string Id
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".device_id");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(path).Trim();
            }
        }
    }

    public static class CrossDeviceInfo
    {
        public static DeviceInfoImplementation Current { get; } = new DeviceInfoImplementation();
    }
}

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>Read from the AndroidManifest.xml copied beside the app, as Android reads it from the installed package.</summary>
        public static string PackageName
        {
            get
            {
                var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"));
                return (string)manifest.Root.Attribute("package");
            }
        }
    }
}
