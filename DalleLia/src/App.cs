using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using RestSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalleLia
{
    public class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// The base of the station API, from DALLELIA_API_URL.
        /// </summary>
        public static string ApiUrl = Environment.GetEnvironmentVariable("DALLELIA_API_URL") ?? "https://wavecast.example/api/";

        /// <summary>
        /// The base of the iTunes Search API, from DALLELIA_ITUNES_URL.
        /// </summary>
        public static string ITunesUrl = Environment.GetEnvironmentVariable("DALLELIA_ITUNES_URL") ?? "https://itunes.apple.com/";

        public static TimerClass NowPlayingtimer;
        public static ActivityIndicator activityIndicator;

        private static StationDatabase database;
        public static StationDatabase Database => database ?? (database = new StationDatabase());

        public App()
        {
            MainPage = new NavigationPage(new NowPlayingPage(null, null));
        }

        /// <summary>
        /// Asks the station API for the station closest to the device's last known location whose
        /// name holds search. Null when the station can't be had.
        /// </summary>
        public static async Task<Station> GetClosestStation(string search)
        {
            try
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                var request = new RestRequest("GetClosestStation.php");
                request.AddParameter("search", search);
                if (location != null)
                {
                    request.AddParameter("lat", location.Latitude.ToString(CultureInfo.InvariantCulture));
                    request.AddParameter("lon", location.Longitude.ToString(CultureInfo.InvariantCulture));
                }
                var response = await new RestClient(ApiUrl).ExecuteGetAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<Station>(response.Content);
                }
            }
            catch (Exception ex)
            {
                var ErrorHolding = new Dictionary<string, string>();
                ErrorHolding.Add("Error: GetClosestStation", ex.Message);
                Analytics.TrackEvent("GetClosestStation - CATCH", ErrorHolding);
            }
            return null;
        }
    }
}
