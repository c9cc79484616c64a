/*
 * Drives the whole app head through AppHost, as a user would. Answer serves a station as the
 * closest one along with a single now-playing entry. WaitForStation waits until both have reached
 * the page, so later steps start from a loaded, polled station. The tests check the startup
 * request and saved row, the console lines from play and stop, the alert when nothing can play
 * yet, and reloading by tapping the error label.
 */
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace DalleLia.Tests
{
    /// <summary>
    /// The Android head's jobs: start on the closest station, play and stop it, retry a failed load.
    /// </summary>
    public class HeadTests
    {
        /// <summary>
        /// id 12 lets the save check see that the stored row gets its own id; the token carries the
        /// name so the saved row can be matched to this station.
        /// </summary>
        private static Station NewStation(string name) => new Station
        {
            id = 12,
            Name = name,
            Stream = "http://127.0.0.1:9/live",
            StreamType = (int)StreamType.CommunityRadioGroup,
            accessToken = "token-" + name,
            Logo = "http://127.0.0.1:9/logo.png",
            BackgroundColor = "#FF0000",
        };

        /// <summary>
        /// The label text is the served artist and title joined by Environment.NewLine, so it shows
        /// only once the first now-playing poll has been applied.
        /// </summary>
        private static void WaitForStation(NowPlayingPage page, string name) =>
            AppHost.WaitFor(() => page._Station?.Name == name && page.FindByName<Label>("labNowPlaying").Text == "Artist" + System.Environment.NewLine + "Title", "the station and its first poll");

        private static void Answer(AppHost host, Station station)
        {
            host.Answers["/api/GetClosestStation.php"] = JsonConvert.SerializeObject(station);
            host.Answers["/api/GetNowPlaying.php"] = "[{\"onAirNowPlayingArtist\":\"Artist\",\"onAirNowPlayingTitle\":\"Title\",\"onAirNowPlayingImage\":\"http://127.0.0.1:9/now.png\"}]";
        }

        [Fact]
        public void StartShowsTheClosestStationSavesItAndPolls()
        {
            using var host = new AppHost();
            // The Geolocation stub parses "52.5,-1.25", and the request is expected to carry
            // lat=52.5&lon=-1.25 after an empty search; StartsWith allows further query
            // parameters.
            System.Environment.SetEnvironmentVariable("DALLELIA_LOCATION", "52.5,-1.25");
            Answer(host, NewStation("Start FM"));

            var page = host.Start();

            WaitForStation(page, "Start FM");
            Assert.Contains(host.Requests, r => r.StartsWith("/api/GetClosestStation.php?search=&lat=52.5&lon=-1.25"));
            Assert.False(page.FindByName<Label>("labMessageHandle").IsVisible);
            Assert.Equal(Color.FromHex("#FF0000"), page.FindByName<Grid>("gridNowPLayingRow").BackgroundColor);
            var logo = page.FindByName<Image>("imgStationLogo");
            Assert.True(logo.IsVisible);
            Assert.Equal("http://127.0.0.1:9/logo.png", ((UriImageSource)logo.Source).Uri.ToString());
            using var db = new SQLiteConnection(StationDatabase.DatabasePath);
            // The row keeps the name and token but not the id 12 that was sent.
            Assert.Contains(db.Table<Station>().ToList(), s => s.Name == "Start FM" && s.accessToken == "token-Start FM" && s.id != 12);
        }

        [Fact]
        public void PlayStartsTheServiceAndStopDestroysIt()
        {
            using var host = new AppHost();
            Answer(host, NewStation("Play FM"));
            var page = host.Start();
            WaitForStation(page, "Play FM");

            AppHost.Tap(page, "BtnPlay");

            Assert.Contains("[screen] keep on: True", AppHost.Output);
            Assert.Contains("[audio] playing http://127.0.0.1:9/live", AppHost.Output);
            Assert.False(page.FindByName<Image>("BtnPlay").IsVisible);
            Assert.True(page.FindByName<Image>("BtnStop").IsVisible);

            AppHost.Tap(page, "BtnStop");

            // Stop must print stopped and, on the very next line, released.
            Assert.Contains("[audio] stopped\n[audio] released", AppHost.Output);
            Assert.Contains("[screen] keep on: False", AppHost.Output);
            Assert.True(page.FindByName<Image>("BtnPlay").IsVisible);
            Assert.False(page.FindByName<Image>("BtnStop").IsVisible);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlayWithoutAStreamAsksToTryAgain(bool stationLoads)
        {
            using var host = new AppHost();
            var station = NewStation("Silent FM");
            // With stationLoads false nothing is answered, so there is no station at all, and Play
            // must give the same alert as for an empty Stream.
            station.Stream = "";
            if (stationLoads)
            {
                Answer(host, station);
            }
            var page = host.Start();
            if (stationLoads)
            {
                WaitForStation(page, "Silent FM");
            }
            else
            {
                // The failed load is over when the error label shows, the view model exists and
                // both closest-station lookups have been made.
                AppHost.WaitFor(() => page.FindByName<Label>("labMessageHandle").IsVisible && page.ViewModel != null && host.Requests.Count == 2, "the load to fail");
            }

            AppHost.Tap(page, "BtnPlay");

            Assert.Contains("[alert] Try Again: Not Ready, Try Again [OK]", AppHost.Output);
            Assert.DoesNotContain("[audio] playing", AppHost.Output);
            Assert.True(page.FindByName<Image>("BtnPlay").IsVisible);
        }

        [Fact]
        public void TapsWhileTheStationLoadsAskToTryAgain()
        {
            using var host = new AppHost();
            Answer(host, NewStation("Slow FM"));
            // Holding every reply keeps the station unloaded while Stop and Play are tapped; Set
            // then lets the held load finish.
            host.Answering.Reset();
            var page = host.Start();

            AppHost.Tap(page, "BtnStop");
            AppHost.Tap(page, "BtnPlay");

            Assert.Contains("[alert] Try Again: Not Ready, Try Again [OK]", AppHost.Output);
            host.Answering.Set();
            WaitForStation(page, "Slow FM");
        }

        [Fact]
        public void TappingTheErrorMessageRetriesTheLoad()
        {
            using var host = new AppHost();
            // With no Answers every request gets a 404, so the start ends on the error message
            // with no station.
            var page = host.Start();
            var message = page.FindByName<Label>("labMessageHandle");
            AppHost.WaitFor(() => message.IsVisible && message.Text == "Error with Internet, Try again" && page.ViewModel != null, "the error message");
            Assert.Null(page._Station);

            // Answers are filled only now, so it is the tap that makes the load succeed.
            Answer(host, NewStation("Retry FM"));
            AppHost.Tap(page, "labMessageHandle");

            WaitForStation(page, "Retry FM");
            Assert.False(message.IsVisible);
        }
    }
}
