/*
 * Checks that each stream type takes its now-playing text from its own source. StartOn names the
 * station, serves it as the closest one and starts the app with an optional poll timer. It waits
 * only for the station, so each test then waits for its own result. The sources are the station
 * API keyed by access token, Shoutcast stats and an Icecast .xspf playlist beside the stream, and
 * a web player for Radio_Co. An iTunes search fills cover art the station leaves out.
 */
using System;
using System.Threading;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace DalleLia.Tests
{
    /// <summary>
    /// Each now-playing source, and the cover art looked up when the station sends none.
    /// </summary>
    public class NowPlayingTests
    {
        private static NowPlayingPage StartOn(AppHost host, Station station, TimerClass pollTimer = null)
        {
            station.Name = "Source FM";
            host.Answers["/api/GetClosestStation.php"] = JsonConvert.SerializeObject(station);
            var page = host.Start(pollTimer);
            AppHost.WaitFor(() => page._Station != null, "the station");
            return page;
        }

        private static Label NowPlaying(Page page) => page.FindByName<Label>("labNowPlaying");

        /// <summary>
        /// Gives null for a source that is not a UriImageSource, such as a bundled file, so WaitFor
        /// keeps polling instead of throwing.
        /// </summary>
        private static string Source(Page page, string image) => (page.FindByName<Image>(image).Source as UriImageSource)?.Uri.ToString();

        [Fact]
        public void StationApiShowsArtistTitleShowAndImages()
        {
            using var host = new AppHost();
            host.Answers["/api/GetNowPlaying.php"] = "[{\"onAirNowPlayingArtist\":\"Artist\",\"onAirNowPlayingTitle\":\"Title\",\"onAirNowPlayingImage\":\"http://127.0.0.1:9/now.png\",\"MainBackgroundImg\":\"http://127.0.0.1:9/wall.png\",\"onAirShow\":\"Breakfast\",\"onAirShowImage\":\"http://127.0.0.1:9/show.png\"}]";

            var page = StartOn(host, new Station { StreamType = (int)StreamType.CommunityRadioGroup, accessToken = "abc" });

            AppHost.WaitFor(() => page.FindByName<Image>("ShowImg").IsVisible, "the show image");
            // The access token is sent as the at parameter of the now-playing request.
            Assert.Contains(host.Requests, r => r.StartsWith("/api/GetNowPlaying.php") && r.Contains("at=abc"));
            Assert.Equal("Artist" + Environment.NewLine + "Title", NowPlaying(page).Text);
            Assert.Equal("Breakfast", page.FindByName<Label>("labShow").Text);
            Assert.Equal("http://127.0.0.1:9/show.png", Source(page, "ShowImg"));
            Assert.Equal("http://127.0.0.1:9/now.png", Source(page, "NowPlayingImg"));
            Assert.Equal("http://127.0.0.1:9/wall.png", Source(page, "imgBackground"));
        }

        [Fact]
        public void ShoutcastShowsTheSongTitleFromItsStats()
        {
            using var host = new AppHost();
            host.Answers["/radio/stream/stats"] = "<SHOUTCASTSERVER><CURRENTLISTENERS>1</CURRENTLISTENERS><SONGTITLE>Band - Song</SONGTITLE><STREAMSTATUS>1</STREAMSTATUS></SHOUTCASTSERVER>";

            // A stream at /radio/stream/stream is expected to have its stats at
            // /radio/stream/stats, whose SONGTITLE becomes the label text.
            var page = StartOn(host, new Station { StreamType = (int)StreamType.Shoutcast, Stream = host.Url + "radio/stream/stream" });

            AppHost.WaitFor(() => NowPlaying(page).Text == "Band - Song", "the song title");
        }

        [Fact]
        public void IcecastShowsTheTrackTitleFromItsPlaylist()
        {
            using var host = new AppHost();
            host.Answers["/live.xspf"] = "<playlist xmlns=\"http://xspf.org/ns/0/\" version=\"1\"><title/><creator/><trackList><track><location>http://host:8000/live</location><creator>Artist</creator><title>Artist - Title</title><annotation>Stream Title: x</annotation><info>http://host</info></track></trackList></playlist>";

            // For a stream at /live the playlist is read from /live.xspf, and the track title, not
            // the creator, becomes the label text.
            var page = StartOn(host, new Station { StreamType = (int)StreamType.IcecastFour, Stream = host.Url + "live" });

            AppHost.WaitFor(() => NowPlaying(page).Text == "Artist - Title", "the track title");
        }

        [Fact]
        public void RadioCoShowsThePlayerPageAndStopsPolling()
        {
            using var host = new AppHost();
            var ticks = 0;
            // The supplied timer stands in for the page's poller and only counts its ticks, 20 ms
            // apart.
            var poll = new TimerClass(TimeSpan.FromMilliseconds(20), () => Interlocked.Increment(ref ticks));

            var page = StartOn(host, new Station { StreamType = (int)StreamType.Radio_Co, Stream = "https://radio.example/s1/listen" }, poll);

            var player = page.FindByName<WebView>("RadioCoNowPlaying");
            AppHost.WaitFor(() => player.IsVisible, "the player page");
            Assert.Contains("data-src=\"https://radio.example/s1/listen\"", ((HtmlWebViewSource)player.Source).Html);
            // The first 100 ms lets a stop already under way take effect; a count unchanged over
            // the next 200 ms, about ten ticks' time, shows the timer was stopped.
            Thread.Sleep(100);
            var stoppedAt = Volatile.Read(ref ticks);
            Thread.Sleep(200);
            Assert.Equal(stoppedAt, Volatile.Read(ref ticks));
        }

        /// <summary>
        /// With no LogoPosSize the art goes to NowPlayingImg as returned; with "12375" it goes to
        /// imgBackground with 100x100bb replaced by 500x500bb.
        /// </summary>
        [Theory]
        [InlineData(null, "NowPlayingImg", "http://127.0.0.1:9/a/100x100bb.jpg")]
        [InlineData("12375", "imgBackground", "http://127.0.0.1:9/a/500x500bb.jpg")]
        public void CoverArtComesFromITunesWhenTheStationSendsNone(string logoPosSize, string image, string artwork)
        {
            using var host = new AppHost();
            host.Answers["/api/GetNowPlaying.php"] = "[{\"onAirNowPlayingArtist\":\"Artist\",\"onAirNowPlayingTitle\":\"Title\"}]";
            host.Answers["/search"] = "{\"resultCount\":1,\"results\":[{\"artistName\":\"Artist\",\"trackName\":\"Title\",\"artworkUrl100\":\"http://127.0.0.1:9/a/100x100bb.jpg\"}]}";

            var page = StartOn(host, new Station { StreamType = (int)StreamType.CommunityRadioGroup, accessToken = "abc", LogoPosSize = logoPosSize });

            AppHost.WaitFor(() => Source(page, image) == artwork, "the cover art");
            // The search term is the label text, artist and title joined by Environment.NewLine,
            // escaped for the URL.
            Assert.Contains(host.Requests, r => r == "/search?term=" + Uri.EscapeDataString("Artist" + Environment.NewLine + "Title"));
        }
    }
}
