/*
 * Checks how NowPlayingPage dresses itself from a Station. PageFor starts the app once so
 * Xamarin.Forms and App are set up, then builds a page straight from the given Station and
 * buttons, so those tests need no served answers. The last test instead serves a station with
 * unreadable colours through AppHost and counts the reports in the captured console.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace DalleLia.Tests
{
    /// <summary>
    /// SetStationSettings' rules: the LogoPosSize code, the colours and the per-station artwork.
    /// </summary>
    public class BrandingTests
    {
        private static NowPlayingPage PageFor(Station station, List<StationButton> buttons = null)
        {
            // using var disposes the host when PageFor returns, stopping its timer and listener,
            // so the page is built and read with no server running.
            using var host = new AppHost();
            host.Start();
            // The started app's two lookups go to this host, not to the next test's.
            AppHost.WaitFor(() => host.Requests.Count == 2, "the closest-station lookups");
            return new NowPlayingPage(station, buttons);
        }

        [Theory]
        [InlineData("12375", Aspect.AspectFill, "Center", "End", 270)]
        [InlineData("4650", Aspect.AspectFit, "Fill", "CenterAndExpand", 180)]
        [InlineData("087ab", Aspect.AspectFit, "FillAndExpand", "EndAndExpand", 360)]
        [InlineData("01123", Aspect.AspectFit, "Start", "Start", 82.8)]
        [InlineData("155", Aspect.AspectFit, "FillAndExpand", "FillAndExpand", -1)]
        public void LogoPosSizePlacesTheLogoAndSizesIt(string logoPosSize, Aspect background, string vertical, string horizontal, double width)
        {
            var page = PageFor(new Station { Name = "Rules FM", LogoPosSize = logoPosSize });

            var logo = page.FindByName<Image>("imgStationLogo");
            Assert.Equal(background, page.FindByName<Image>("imgBackground").Aspect);
            Assert.Equal(vertical, Options(logo.VerticalOptions));
            Assert.Equal(horizontal, Options(logo.HorizontalOptions));
            // Precision 6 compares after rounding to six decimals, so a computed 82.8 passes
            // despite floating-point error; -1 is the WidthRequest Xamarin.Forms keeps when none
            // is set.
            Assert.Equal(width, logo.WidthRequest, 6);
            Assert.Equal(2, Grid.GetRowSpan(logo));
        }

        /// <summary>
        /// Rebuilds the LayoutOptions name: Alignment End with Expands true gives "EndAndExpand",
        /// and Fill without Expands gives "Fill".
        /// </summary>
        private static string Options(LayoutOptions options) => options.Alignment + (options.Expands ? "AndExpand" : "");

        [Fact]
        public void ColoursBackgroundAndButtonArtworkFollowTheStation()
        {
            // Each button's url is the name of the page image it restyles, and buttonurl is the
            // artwork that image should show.
            var buttons = new List<StationButton>
            {
                new StationButton { url = "BtnPlay", buttonurl = "http://127.0.0.1:9/play-red.png" },
                new StationButton { url = "BtnStop", buttonurl = "http://127.0.0.1:9/stop-red.png" },
            };
            var page = PageFor(new Station { Name = "Red FM", BackgroundColor = "#AA0000", MainBackgroundColor = "#110000", MainTextColor = "#FFEEEE", MainBackgroundImg = "http://127.0.0.1:9/wall.png" }, buttons);

            Assert.Equal(Color.FromHex("#AA0000"), page.FindByName<Grid>("gridNowPLayingRow").BackgroundColor);
            Assert.Equal(Color.FromHex("#110000"), page.BackgroundColor);
            Assert.Equal(Color.FromHex("#FFEEEE"), page.FindByName<Label>("labNowPlaying").TextColor);
            Assert.Equal(Color.FromHex("#FFEEEE"), page.FindByName<Label>("labShow").TextColor);
            Assert.Equal("http://127.0.0.1:9/wall.png", ((UriImageSource)page.FindByName<Image>("imgBackground").Source).Uri.ToString());
            Assert.Equal("http://127.0.0.1:9/play-red.png", ((UriImageSource)page.FindByName<Image>("BtnPlay").Source).Uri.ToString());
            Assert.Equal("http://127.0.0.1:9/stop-red.png", ((UriImageSource)page.FindByName<Image>("BtnStop").Source).Uri.ToString());

            // A station with none of these fields leaves the bundled background.png and play.png
            // in place.
            var plain = PageFor(new Station { Name = "Plain FM" });

            Assert.Equal("background.png", ((FileImageSource)plain.FindByName<Image>("imgBackground").Source).File);
            Assert.Equal("play.png", ((FileImageSource)plain.FindByName<Image>("BtnPlay").Source).File);
        }

        [Fact]
        public void UnreadableColoursAreReportedAndTheRowKeepsItsColour()
        {
            using var host = new AppHost();
            // Only the closest-station path is answered; GetNowPlaying gets a 404.
            host.Answers["/api/GetClosestStation.php"] = JsonConvert.SerializeObject(new Station { Name = "Odd FM", BackgroundColor = "nocolour", MainBackgroundColor = "nocolour" });

            var page = host.Start();

            // The closest-station load applies the settings twice; each run reports both colours.
            AppHost.WaitFor(() => Regex.Matches(AppHost.Output, @"\[analytics\] CATCH: MainBackgroundColor").Count == 2, "both loads to report");
            // These are exact counts, so a third report of either colour would also fail.
            Assert.Equal(2, Regex.Matches(AppHost.Output, @"\[analytics\] CATCH: BackgroundColor").Count);
            Assert.Equal("Odd FM", page._Station.Name);
            // The row stays #FAFAFA because neither unreadable value is applied.
            Assert.Equal(Color.FromHex("#FAFAFA"), page.FindByName<Grid>("gridNowPLayingRow").BackgroundColor);
        }
    }
}
