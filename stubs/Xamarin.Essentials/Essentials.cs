// Stand-in for the device side of Xamarin.Essentials: only the members that the app calls, with the
// package's signatures. Preferences live in memory, the network is always there, the screen and
// share sheet print what they would do, and the last known location comes from DALLELIA_LOCATION.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Empty in this stub, while the real Platform.Init keeps the activity for later Essentials
        /// calls.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }

    public static class Preferences
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static void Set(string key, string value) => Set<string>(key, value);

        public static void Set(string key, int value) => Set<int>(key, value);

        private static T Get<T>(string key, T defaultValue)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? (T)value : defaultValue;
            }
        }

        private static void Set<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public readonly struct DevicePlatform
    {
        private readonly string devicePlatform;

        internal DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public override string ToString() => devicePlatform ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string deviceIdiom;

        internal DeviceIdiom(string deviceIdiom) => this.deviceIdiom = deviceIdiom;

        public override string ToString() => deviceIdiom ?? string.Empty;
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Model and Manufacturer are fixed here, and Name and VersionString come from the machine
        /// running the code, where the real DeviceInfo reads each of them from the device.
        /// </summary>
        public static string Model => "Headless";

        public static string Manufacturer => "DalleLia";

        public static string Name => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.VersionString;

        public static DevicePlatform Platform => new DevicePlatform("Android");

        public static DeviceIdiom Idiom => new DeviceIdiom("Phone");
    }

    public static class DeviceDisplay
    {
        private static bool keepScreenOn;

        public static bool KeepScreenOn
        {
            get => keepScreenOn;
            set
            {
                keepScreenOn = value;
                Console.WriteLine($"[screen] keep on: {value}");
            }
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title} {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The location given as "lat,lon" in DALLELIA_LOCATION; null when it is not set.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("DALLELIA_LOCATION");
            if (string.IsNullOrEmpty(setting))
            {
                return Task.FromResult<Location>(null);
            }
            var parts = setting.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}
