/*
 * Shows a radio station's now-playing screen: it lays out the station's logo, colors and
 * background, plays or stops its stream through the view model, and polls for the current track
 * and show. The constructor passes the station to LoadScreen, which either looks up the closest
 * station or switches to the given one, applies SetStationSettings, builds a new
 * StreamingViewModel and starts the app-wide App.NowPlayingtimer. Each timer tick runs
 * GetPlayingNowInfo, which fetches track data on a worker thread in the way the station's
 * StreamType requires and then updates the views on the main thread. When no track image comes
 * back, ITunesNowPlaying searches for artwork instead. _Station, the view model and ErrorHolding
 * are shared by all these methods, and failures go to App Center Analytics events that carry
 * ErrorHolding rather than to the user.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DalleLia
{
    [DesignTimeVisible(false)]
    public partial class NowPlayingPage : ContentPage
    {
        /// <summary>
        /// The station shown on the page. It stays null until LoadScreen assigns either the given
        /// station or the closest one. Most methods below read it without a null check, so they
        /// rely on it having been set.
        /// </summary>
        public Station _Station;
        /// <summary>
        /// Reads the binding context as the view model. It is null until LoadScreen assigns a new
        /// StreamingViewModel, so callers check for null or use "?.".
        /// </summary>
        public StreamingViewModel ViewModel => (StreamingViewModel)BindingContext;

        /// <summary>
        /// Holds the properties sent with every Analytics.TrackEvent call from this page. It starts
        /// with the station's Name. Several catch blocks replace it with a fresh dictionary, and
        /// that drops Name from later events.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> ErrorHolding;

        /// <summary>
        /// Starts as an empty list, so the LINQ lookups in LoadScreen still work when no button
        /// list is passed in.
        /// </summary>
        System.Collections.Generic.List<StationButton> _lstButtons = new System.Collections.Generic.List<StationButton>();
        /// <summary>
        /// LoadScreen is async void, so the constructor returns before any station lookup or
        /// network fetch has finished.
        /// </summary>
        public NowPlayingPage(Station currentStation, System.Collections.Generic.List<StationButton> lstButtons)
        {
            InitializeComponent();
            ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
            if (currentStation != null)
            {
                if (!string.IsNullOrEmpty(currentStation.Name))
                {
                    ErrorHolding.Add("Name", currentStation.Name);
                }

                // The button list is kept only when a station is also given. With a null station
                // the empty default list stays in place.
                if (lstButtons != null)
                {
                    _lstButtons = lstButtons;
                }
            }

            // Keeps the iOS layout inside the safe area, clear of the notch and the home
            // indicator.
            On<iOS>().SetUseSafeArea(true);

            LoadScreen(currentStation);
           
        }

        /// <summary>
        /// Creates the app-wide timer only on the first call, so Seconds matters only then and
        /// every later call returns the stored instance. The callback stays bound to
        /// FirePlayingInfo of the page instance that first created the timer.
        /// </summary>
        public TimerClass GetTimerClass(int Seconds)
        {
            if (App.NowPlayingtimer == null)
            {
                App.NowPlayingtimer = new TimerClass(TimeSpan.FromSeconds(Seconds), FirePlayingInfo);
            }
            return App.NowPlayingtimer;
        }

        /// <summary>
        /// Runs the fetch without awaiting it, so a timer tick does not wait on the network. The
        /// arguments passed to SafeFireAndForget decide how any exception is handled.
        /// </summary>
        private void FirePlayingInfo()
        {
            GetPlayingNowInfo().SafeFireAndForget(false, null);
        }
        /// <summary>
        /// Used by the constructor and by the retry tap. It sets up the layout, view model, timer
        /// and button images, and then triggers the first now-playing fetch.
        /// </summary>
        private async void LoadScreen(Station currentStation)
        {
            // With no station given, the closest one is looked up here, and it is looked up again
            // below before polling starts.
            if (currentStation == null)
            {
                _Station = currentStation;
                await GetClosestStation();
            }
            else
            {
                // On a new page _Station is still null, so ChangeStation always runs first and
                // stops the shared timer and any playback left from before. On a retry with the
                // same station the call is skipped.
                if (_Station == null || currentStation != _Station)
                {
                    ChangeStation();
                }
                _Station = currentStation;
            }
            // The rows are rebuilt in code: two star rows sized 4:2 share the space that is left
            // over, and the last row is a fixed 85 units high.
            MainGrid.RowDefinitions = new RowDefinitionCollection();
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(85, GridUnitType.Absolute) });
            // A new view model is created on every load, so any later Play or Stop acts on this
            // instance.
            BindingContext = new StreamingViewModel();


            // The 15-second period takes effect only if no timer exists yet.
            App.NowPlayingtimer = GetTimerClass(15);
            if (currentStation == null)
            {
                // The timer is started only when a station was actually found. Otherwise the error
                // label set by GetClosestStation stays on screen.
                if (await GetClosestStation())
                {
                    GetPlayingNowInfo();
                    App.NowPlayingtimer.Start();
                }

            }
            else
            {
                _Station = currentStation;
                // Hides any earlier "Error with Internet" or "Retrying" message once a station is
                // known.
                labMessageHandle.IsVisible = false;
                SetStationSettings();
                GetPlayingNowInfo();
                App.NowPlayingtimer.Start();
            }

            App.activityIndicator = new ActivityIndicator { IsRunning = false };

            // The play and stop buttons are found by the special url values "BtnPlay" and
            // "BtnStop", and their buttonurl holds the image address. When no entry matches, the
            // images defined in XAML stay.
            var bPlay = _lstButtons.Where(x => x.url == "BtnPlay").FirstOrDefault();
            var bStop = _lstButtons.Where(x => x.url == "BtnStop").FirstOrDefault();
            if (bPlay != null)
            {
                // A badly formed address makes new Uri throw. The catch ignores it, so the default
                // image stays.
                try
                {
                    if (!string.IsNullOrEmpty(bPlay.buttonurl))
                    {
                        BtnPlay.Source = ImageSource.FromUri(new Uri(bPlay.buttonurl));
                    }
                }
                catch (Exception)
                {
                }
            }
            if (bStop != null)
            {
                // Handled the same way as the play button: an address that fails to parse leaves
                // the default stop image.
                try
                {
                    if (!string.IsNullOrEmpty(bStop.buttonurl))
                    {
                        BtnStop.Source = ImageSource.FromUri(new Uri(bStop.buttonurl));
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Opens an Info page in the station's text and background colors, showing the button's
        /// content and url.
        /// </summary>
        private async void OpenButton(StationButton bt)
        {
            await Navigation.PushAsync(new Info(_Station.TextColor, _Station.BackgroundColor, bt.content, bt.url));
        }

        /// <summary>
        /// Applies the station's layout string, logo, colors and background image to the views. It
        /// needs _Station to be set. Only the color and background-image parts are inside try
        /// blocks.
        /// </summary>
        private void SetStationSettings()
        {

            // The converter parses color strings such as "#FF0000" or named colors. A value it
            // cannot parse makes it throw, and the catches below handle that.
            ColorTypeConverter converter = new ColorTypeConverter();
            // LogoPosSize uses five digit characters: aspect flag, vertical option, horizontal
            // option, then two digits of width percent. For example "12375" gives AspectFill,
            // Center, End and a logo 75% of the screen width. A four-character value such as
            // "2375" becomes "02375", which gives AspectFit, Center, End and 75%.
            if (!string.IsNullOrEmpty(_Station.LogoPosSize))
            {
                //if no size add asjust this solves previous database issue
                if (_Station.LogoPosSize.Length == 4)
                {
                    _Station.LogoPosSize = "0" + _Station.LogoPosSize;
                }
                //new size is being used
                if (_Station.LogoPosSize.Length == 5)
                {
                    // Measures against the width of the app's main page rather than this page, so
                    // the percentage is a share of the whole window.
                    var screenSize = Xamarin.Forms.Application.Current.MainPage.Width;
                    var setWidth = _Station.LogoPosSize.Substring(_Station.LogoPosSize.Length - 2);
                    var SetWidthInt = 100;
                    // If the percent digits do not parse, the width stays at the 100 it started
                    // with. Example: a 360-wide screen with "…75" gives 360 / 100 * 75 = 270; with
                    // "…ab" it gives 360.
                    if (!int.TryParse(setWidth, out SetWidthInt))
                    {
                        SetWidthInt = 100;
                    }
                    var FinalSize = screenSize / 100 * SetWidthInt;
                    imgStationLogo.WidthRequest = FinalSize;

                    // Only the character '1' selects AspectFill. Any other first character gives
                    // AspectFit.
                    if (_Station.LogoPosSize[0].ToString() == "1")
                    {
                        imgBackground.Aspect = Xamarin.Forms.Aspect.AspectFill;
                    }
                    else
                    {
                        imgBackground.Aspect = Xamarin.Forms.Aspect.AspectFit;
                    }

                    // Digits 1 to 7 pick the vertical layout option, and any other character falls
                    // through to FillAndExpand.
                    switch (_Station.LogoPosSize[1].ToString())
                    {
                        case "1":
                            imgStationLogo.VerticalOptions = LayoutOptions.Start;
                            break;
                        case "2":
                            imgStationLogo.VerticalOptions = LayoutOptions.Center;
                            break;
                        case "3":
                            imgStationLogo.VerticalOptions = LayoutOptions.End;
                            break;
                        case "4":
                            imgStationLogo.VerticalOptions = LayoutOptions.Fill;
                            break;
                        case "5":
                            imgStationLogo.VerticalOptions = LayoutOptions.StartAndExpand;
                            break;
                        case "6":
                            imgStationLogo.VerticalOptions = LayoutOptions.CenterAndExpand;
                            break;
                        case "7":
                            imgStationLogo.VerticalOptions = LayoutOptions.EndAndExpand;
                            break;
                        default:
                            imgStationLogo.VerticalOptions = LayoutOptions.FillAndExpand;
                            break;

                    }
                    // The third character maps to the horizontal option by the same table as the
                    // vertical one.
                    switch (_Station.LogoPosSize[2].ToString())
                    {
                        case "1":
                            imgStationLogo.HorizontalOptions = LayoutOptions.Start;
                            break;
                        case "2":
                            imgStationLogo.HorizontalOptions = LayoutOptions.Center;
                            break;
                        case "3":
                            imgStationLogo.HorizontalOptions = LayoutOptions.End;
                            break;
                        case "4":
                            imgStationLogo.HorizontalOptions = LayoutOptions.Fill;
                            break;
                        case "5":
                            imgStationLogo.HorizontalOptions = LayoutOptions.StartAndExpand;
                            break;
                        case "6":
                            imgStationLogo.HorizontalOptions = LayoutOptions.CenterAndExpand;
                            break;
                        case "7":
                            imgStationLogo.HorizontalOptions = LayoutOptions.EndAndExpand;
                            break;
                        default:
                            imgStationLogo.HorizontalOptions = LayoutOptions.FillAndExpand;
                            break;
                    }

                }
                else
                {
                    // A LogoPosSize of any other length keeps only the fill defaults and a fitted
                    // background.
                    imgBackground.Aspect = Xamarin.Forms.Aspect.AspectFit;
                    imgStationLogo.VerticalOptions = LayoutOptions.FillAndExpand;
                    imgStationLogo.HorizontalOptions = LayoutOptions.FillAndExpand;
                }
                // The logo spans both star rows until a show name arrives, and then
                // GetPlayingNowInfo shrinks it to one row to make room for the show grid.
                Grid.SetRowSpan(imgStationLogo, 2);
            }
            else
            {
                imgStationLogo.VerticalOptions = LayoutOptions.FillAndExpand;
                imgStationLogo.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            // The logo is hidden unless the station has a Logo address, and then it is loaded from
            // that address.
            imgStationLogo.IsVisible = false;
            if (!string.IsNullOrEmpty(_Station.Logo))
            {
                imgStationLogo.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(_Station.Logo));
                imgStationLogo.IsVisible = true;
            }
            try
            {
                if (!string.IsNullOrEmpty(_Station.BackgroundColor))
                {
                    gridNowPLayingRow.BackgroundColor = (Color)converter.ConvertFromInvariantString(_Station.BackgroundColor);
                }
            }
            catch (Exception ex)
            {
                // The key is set, not added, so a second failure on the same page replaces it.
                ErrorHolding["SetStation Settings Error"] = ex.Message;
                Analytics.TrackEvent("CATCH: BackgroundColor", ErrorHolding);
            }
            // The main color, background image and text color share one try block, so a bad main
            // color skips the background and text settings that follow it.
            try
            {
                if (!string.IsNullOrEmpty(_Station.MainBackgroundColor))
                {
                    BackgroundColor = (Color)converter.ConvertFromInvariantString(_Station.MainBackgroundColor);
                }
                // The station's own background image comes first. The bundled background.png is
                // used only when the station has neither an image nor a main color. With only a
                // color set, the image is left as it is.
                if (!string.IsNullOrEmpty(_Station.MainBackgroundImg))
                {
                    imgBackground.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(_Station.MainBackgroundImg));
                    imgBackground.IsVisible = true;
                }else if (string.IsNullOrEmpty(_Station.MainBackgroundColor))
                {
                    imgBackground.IsVisible = true;
                    imgBackground.Source = Xamarin.Forms.ImageSource.FromFile("background.png");
                }

                // The same text color is used for both the track label and the show label.
                if (!string.IsNullOrEmpty(_Station.MainTextColor))
                {
                    var TextColor = (Color)converter.ConvertFromInvariantString(_Station.MainTextColor);
                    labNowPlaying.TextColor = TextColor;
                    labShow.TextColor = TextColor;
                }
            }
            catch (Exception ex)
            {
                ErrorHolding["SSS Error"] = ex.Message;
                Analytics.TrackEvent("CATCH: MainBackgroundColor", ErrorHolding);
            }
        }

        /// <summary>
        /// The prompt appears only when RateCounter equals 10 plus RateCounterDelay. With a delay
        /// of 0 it appears at a count of 10. Choosing Later raises the delay to 10, so the next
        /// prompt comes at a count of 20. Choosing Rate Now adds one to the counter, so the
        /// equality no longer holds at the current count. This method only reads the counter
        /// otherwise.
        /// </summary>
        async void CanRateApp()
        {
            int RateCounterDelay = Preferences.Get("RateCounterDelay", 0);
            int RateCount = Preferences.Get("RateCounter", 0);
            if (RateCount == 10 + RateCounterDelay)
            {
                // The dialog returns true for "Rate Now" and false for "Later".
                bool answer = await DisplayAlert("Rate Wavecast", "Would you like to rate Wavecast?", "Rate Now", "Later");
                if (answer)
                {
                    // The platform-specific rating screen comes from DependencyService, so each
                    // platform must register an IAppRating implementation.
                    DependencyService.Get<IAppRating>().RateApp();
                    RateCount += 1;
                    Preferences.Set("RateCounter", RateCount);

                }
                else
                {
                    RateCounterDelay += 10;
                    Preferences.Set("RateCounterDelay", RateCounterDelay);
                }
            }
        }
        /// <summary>
        /// Asks App for the closest station and stores it in _Station. It returns true when a
        /// station came back, and false after showing the error label.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetClosestStation()
        {
            // The result replaces _Station even when it is null, and the else branch below handles
            // that case.
            _Station = await App.GetClosestStation("");
            if (_Station != null)
            {
                labMessageHandle.IsVisible = false;
                SetStationSettings();
                // isNetworked is derived from the networked text: any non-empty value counts as
                // true.
                if (!string.IsNullOrEmpty(_Station.networked))
                {
                    _Station.isNetworked = true;
                }
                else
                {
                    _Station.isNetworked = false;
                }
                // The station is saved with id 0 before it is written to the local database.
                _Station.id = 0;
                await App.Database.SaveItemAsync(_Station);
                return true;
            }
            else
            {
                // This label is also the retry target: tapping it calls
                // TapGestureRecognizer_Tapped, which reloads the screen.
                labMessageHandle.Text = "Error with Internet, Try again";
                labMessageHandle.IsVisible = true;
                return false;
            }
        }

        /// <summary>
        /// Keeps the screen awake while the stream plays. An empty Stream, or no view model yet,
        /// means the station has not loaded yet, so the user is asked to try again.
        /// </summary>
        private void Play_tapped(object sender, EventArgs e)
        {
            try
            {
                DeviceDisplay.KeepScreenOn = true;
            }
            catch (Exception ex)
            {
                ErrorHolding.Add("Play Error", ex.Message);
                Analytics.TrackEvent($"Cant Turn Keep Screen On", ErrorHolding);
            }
            // Checks both the stream address and the view model, because either may still be
            // missing while LoadScreen is in progress.
            if (!string.IsNullOrEmpty(_Station?.Stream) && ViewModel != null)
            {
                ViewModel.Play(_Station.Stream);
            }
            else
            {
                // Not awaited, so the handler returns at once while the alert is shown.
                DisplayAlert("Try Again", "Not Ready, Try Again", "OK");
            }
            
        }
        /// <summary>
        /// Stops playback when a view model exists, then lets the screen sleep again. This undoes
        /// what Play_tapped turned on.
        /// </summary>
        private void Stop_tapped(object sender, EventArgs e)
        {

            ViewModel?.Stop();

            try
            {
                DeviceDisplay.KeepScreenOn = false;
            }
            catch (Exception ex)
            {
                ErrorHolding.Add("Stop Error", ex.Message);
                Analytics.TrackEvent($"Cant Turn Keep Screen Off", ErrorHolding);
            }

        }
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The message page opens only for stations with an access token. Without one the tap
            // is only logged, and the user sees nothing.
            if (!string.IsNullOrEmpty(_Station.accessToken))
            {
                await Navigation.PushAsync(new Message(_Station));
            }
            else
            {

                Analytics.TrackEvent($"Cant Open Station - No Access Token", ErrorHolding);
            }

        }

        /// <summary>
        /// Stops the shared now-playing timer and the current playback before a different station
        /// takes over. It contains no await, so it runs to the end before its caller continues.
        /// </summary>
        public async void ChangeStation()
        {
            try
            {
                if (App.NowPlayingtimer != null)
                {
                    App.NowPlayingtimer.Stop();
                }
                if (ViewModel != null)
                {
                    ViewModel.Stop();
                }
               
            }
            catch (Exception ex)
            {
                // A new dictionary is made here, so the event carries only this error and not the
                // station Name.
                ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
                ErrorHolding.Add("Chnage Station Error", ex.Message);
                Analytics.TrackEvent("Change Station - CATCH", ErrorHolding);
            }
        }

        /// <summary>
        /// Replaces only the last match. For example, "a/stream/b/stream" with "stream" replaced by
        /// "stats" gives "a/stream/b/stats". When Find does not occur, Source is returned
        /// unchanged.
        /// </summary>
        public static string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            // string.LastIndexOf(string) compares using the current culture.
            int place = Source.LastIndexOf(Find);

            if (place == -1)
                return Source;

            return Source.Remove(place, Find.Length).Insert(place, Replace);
        }

        /// <summary>
        /// Fetches on a worker thread through Task.Run, and sets labels, images and WebView sources
        /// on the main thread. The result is always true: every failure is caught and logged.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> GetPlayingNowInfo()
        {
            return await System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    PlayingInfo pInfo = null;
                    // A station without a StreamType skips both fetching and view updates, and
                    // still returns true.
                    if (_Station.StreamType != null)
                    {
                        string NowPlaying = string.Empty;
                        string NowShow = string.Empty;
                        string NowPlayingImgUrl = string.Empty;
                        string MainBackgroundImg = string.Empty;
                        string NowShowImg = string.Empty;
                        //goes through Now playing options
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            switch (_Station.StreamType.Value)
                            {
                                // None and IceCast2 fetch nothing, so their text stays empty and
                                // the track and show views are hidden.
                                case (int)StreamType.None:

                                    break;
                                case (int)StreamType.IceCast2:

                                    break;
                                case (int)StreamType.Shoutcast:
                                    var shoutcastSerializer = new XmlSerializer(typeof(SHOUTCASTSERVER));
                                    var client = new WebClient();
                                    // The stats address comes from the stream address by replacing
                                    // its last "stream" with "stats".
                                    var statsUrl = ReplaceLastOccurrence(_Station.Stream, "stream", "stats");
                                    // The bytes are decoded with the platform default encoding and
                                    // then encoded again as UTF-8, so that XmlSerializer reads
                                    // them as a stream.
                                    var content = Encoding.Default.GetString(client.DownloadData(statsUrl));
                                    System.IO.Stream statsStream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(content));

                                    // Only SONGTITLE is used, so Shoutcast stations never show a
                                    // show name or images.
                                    var shout = (SHOUTCASTSERVER)shoutcastSerializer.Deserialize(statsStream);
                                    NowPlaying = shout.SONGTITLE;
                                    break;
                                case (int)StreamType.IcecastFour:
                                    var icecastSerializer = new XmlSerializer(typeof(playlist));

                                    var webclient = new WebClient();
                                    // Icecast stations serve an XSPF playlist at the stream
                                    // address plus ".xspf". The title of its single track becomes
                                    // the now-playing text.
                                    var xspf = Encoding.Default.GetString(webclient.DownloadData(_Station.Stream + ".xspf"));
                                    System.IO.Stream xspfStream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xspf));

                                    var icecastPlaylist = (playlist)icecastSerializer.Deserialize(xspfStream);
                                    NowPlaying = icecastPlaylist.trackList.track.title;
                                    break;
                                case (int)StreamType.Radio_Co:
                                    // This case fetches nothing itself. It loads an HTML page with
                                    // the player script into the RadioCoNowPlaying web view, and
                                    // the script shows the track there. NowPlaying stays empty, so
                                    // labNowPlaying is hidden.
                                    HtmlWebViewSource radioCoSource = new HtmlWebViewSource();
                                    radioCoSource.Html = $"<script src=\"https://code.jquery.com/jquery-1.11.3.min.js\"></script><script src=\"https://public.radio.co/playerapi/jquery.radiocoplayer.min.js\"></script><div class=\"radioplayer\" data-src=\"{_Station.Stream}\" data-autoplay=\"false\" data-playbutton=\"false\" data-volumeslider=\"false\" data-elapsedtime=\"false\" data-nowplaying=\"true\" data-showplayer=\"false\" data-volume=\"1\" data-showartwork=\"false\"></div><script>var player = $('.radioplayer').radiocoPlayer();</script>";
                                    await Device.InvokeOnMainThreadAsync(() =>
                                    {
                                        RadioCoNowPlaying.Source = radioCoSource;
                                        RadioCoNowPlaying.IsVisible = true;
                                    });
                                    // The shared timer is stopped after the web view is set up, so
                                    // no more polls run for this station.
                                    App.NowPlayingtimer.Stop();
                                    break;
                                case (int)StreamType.CommunityRadioGroup:
                                    try
                                    {
                                        var url = App.ApiUrl + "GetNowPlaying.php";

                                        // This sets TLS 1.2 for every ServicePointManager
                                        // connection in the process, not only this request.
                                        ServicePointManager.SecurityProtocol =
                                            SecurityProtocolType.Tls12;
                                        var nowPlayingClient = new RestClient(url);
                                        var request = new RestRequest();
                                        // refreshtime holds DateTime.ToBinary of the local time,
                                        // so each poll sends a different value.
                                        request.AddParameter("refreshtime", DateTime.Now.ToBinary());
                                        request.AddParameter("at", _Station.accessToken);
                                        request.AddParameter("user", Preferences.Get("my_deviceId", string.Empty));
                                        // Device details are optional. If reading them fails, the
                                        // failure is logged and the request is still sent without
                                        // the remaining fields.
                                        try
                                        {
                                            request.AddParameter("deviceName", DeviceInfo.Name);
                                            request.AddParameter("manufacturer", DeviceInfo.Manufacturer);
                                            request.AddParameter("device", DeviceInfo.Model);
                                            // The parameter name "idiom " is sent exactly as
                                            // written, including its trailing space.
                                            request.AddParameter("idiom ", DeviceInfo.Idiom);
                                            request.AddParameter("version", DeviceInfo.VersionString);
                                            request.AddParameter("platform", DeviceInfo.Platform);
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
                                            ErrorHolding.Add("Error: GetPlayingNowInfo(adding Parameters)", ex.Message);
                                            Analytics.TrackEvent("CATCH: GetPlayingNowInfo(Addding Parameters)", ErrorHolding);
                                        }

                                        // A synchronous GET, which is acceptable here because the
                                        // whole fetch runs inside Task.Run.
                                        var nowPlayingResponse = nowPlayingClient.Get(request);
                                        if (nowPlayingResponse.StatusCode == System.Net.HttpStatusCode.OK)
                                        {
                                            System.Collections.Generic.List<PlayingInfo> pInfoList = null;
                                            // If deserialization fails, pInfoList stays null, the
                                            // FirstOrDefault call below throws, and the enclosing
                                            // catch logs the error. No fields are filled in that
                                            // case.
                                            try
                                            {
                                                pInfoList = JsonConvert.DeserializeObject<System.Collections.Generic.List<PlayingInfo>>(nowPlayingResponse.Content);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
                                                ErrorHolding.Add("Error: GetPlayingNowInfo", ex.Message);
                                                Analytics.TrackEvent("CATCH: GetPlayingNowInfo(DeserializeObject)", ErrorHolding);
                                            }
                                            // Only the first entry of the returned list is used.
                                            pInfo = pInfoList.FirstOrDefault();
                                            if (pInfo != null)
                                            {
                                                // Artist and title are joined by a line break.
                                                // Artist "A" with title "B" gives "A" then "B" on
                                                // the next line, and a title alone gives just "B".
                                                if (!string.IsNullOrEmpty(pInfo.onAirNowPlayingArtist))
                                                {
                                                    NowPlaying = pInfo.onAirNowPlayingArtist;
                                                }
                                                if (!string.IsNullOrEmpty(pInfo.onAirNowPlayingTitle))
                                                {
                                                    if (!string.IsNullOrEmpty(NowPlaying))
                                                    {
                                                        NowPlaying += Environment.NewLine;
                                                    }
                                                    NowPlaying += pInfo.onAirNowPlayingTitle;
                                                }
                                                // Each field is copied only when non-empty, so a
                                                // missing value leaves its default empty string and
                                                // later hides or skips the matching view.
                                                if (!string.IsNullOrEmpty(pInfo.onAirNowPlayingImage))
                                                {
                                                    NowPlayingImgUrl = pInfo.onAirNowPlayingImage;
                                                }
                                                if (!string.IsNullOrEmpty(pInfo.MainBackgroundImg))
                                                {
                                                    MainBackgroundImg = pInfo.MainBackgroundImg;
                                                }
                                                if (!string.IsNullOrEmpty(pInfo.onAirShow))
                                                {
                                                    NowShow = pInfo.onAirShow;
                                                }
                                                if (!string.IsNullOrEmpty(pInfo.onAirShowImage))
                                                {
                                                    NowShowImg = pInfo.onAirShowImage;
                                                }
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
                                        ErrorHolding.Add("Error: GetPlaying Info FULL", ex.Message);
                                        Analytics.TrackEvent("GetPlaying Info - CATCH: ", ErrorHolding);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Views are only changed on the main thread.
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                        // The new theme is chosen by the same five-character LogoPosSize rule that
                        // SetStationSettings uses. It decides whether iTunes artwork replaces the
                        // background or fills NowPlayingImg.
                        bool useNewTheme = false;
                        if (!string.IsNullOrEmpty(_Station.LogoPosSize) && _Station.LogoPosSize.Length == 5)
                        {
                            useNewTheme = true;
                        }
                        if (!string.IsNullOrEmpty(NowPlaying))
                        {
                            // Views change only when the text differs from what the label already
                            // shows, so repeated polls of the same track cause no fading.
                            if (labNowPlaying.Text != NowPlaying)
                            {
                                // When a track image URL is supplied, the image fades out for one
                                // second, is swapped, and then fades back in. The fade-in is not
                                // awaited.
                                if (!string.IsNullOrEmpty(NowPlayingImgUrl))
                                {
                                    if (NowPlayingImg.Source == null || ((UriImageSource)NowPlayingImg.Source).GetValue(UriImageSource.UriProperty).ToString() != NowPlayingImgUrl)
                                    {
                                        await NowPlayingImg.FadeTo(0, 1000);
                                        NowPlayingImg.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(NowPlayingImgUrl));
                                        NowPlayingImg.IsVisible = true;
                                        NowPlayingImg.FadeTo(1, 1000);
                                    }
                                }
                                else
                                {
                                    // Without a supplied image, the artwork is looked up from the
                                    // unescaped track text. The call is not awaited, so the label
                                    // below updates at once.
                                    NowPlayingImg.IsVisible = false;
                                    ITunesNowPlaying(useNewTheme, Uri.UnescapeDataString(NowPlaying));
                                }
                                // A background image sent with the track takes priority. Otherwise
                                // the station's own MainBackgroundImg is restored if a track
                                // artwork had replaced it.
                                if (!string.IsNullOrEmpty(MainBackgroundImg))
                                {
                                    // The type check matters because the background may hold the
                                    // bundled file image, which is not a UriImageSource.
                                    if (imgBackground.Source == null || !(imgBackground.Source is UriImageSource) || ((UriImageSource)imgBackground.Source).GetValue(UriImageSource.UriProperty).ToString() != MainBackgroundImg)
                                    {
                                        imgBackground.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(MainBackgroundImg));
                                        imgBackground.IsVisible = true;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(_Station.MainBackgroundImg))
                                {
                                    if (imgBackground.Source == null || ((UriImageSource)imgBackground.Source).GetValue(UriImageSource.UriProperty).ToString() != _Station.MainBackgroundImg)
                                    {
                                        imgBackground.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(_Station.MainBackgroundImg));
                                        imgBackground.IsVisible = true;
                                    }
                                }

                                labNowPlaying.IsVisible = true;
                                // The text is unescaped before display, so percent-encoded
                                // characters in the feed appear as plain characters.
                                labNowPlaying.Text = Uri.UnescapeDataString(NowPlaying);

                            }
                        }
                        else
                        {
                            labNowPlaying.IsVisible = false;
                            NowPlayingImg.IsVisible = false;
                        }


                        // When a show name arrives, the logo shrinks to one row and the show grid
                        // appears. An empty show name hides the show label and the show grid.
                        if (!string.IsNullOrEmpty(NowShow))
                        {
                            if (labShow.Text != NowShow)
                            {
                                Grid.SetRowSpan(imgStationLogo, 1);
                                labShow.Text = NowShow;

                                labShow.IsVisible = true;
                                ShowGrid.IsVisible = true;

                            }
                            if (!string.IsNullOrEmpty(NowShowImg))
                            {
                                // The current show image address is read first, so the same image
                                // is not faded and loaded again on every poll.
                                string CurrentUrl = string.Empty;
                                if (ShowImg.Source != null)
                                {
                                    CurrentUrl = ((UriImageSource)ShowImg.Source).GetValue(UriImageSource.UriProperty).ToString();
                                }
                                if (ShowImg.Source == null || CurrentUrl != NowShowImg)
                                {
                                    ShowGrid.IsVisible = true;
                                    await ShowImg.FadeTo(0, 1000);
                                    ShowImg.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(NowShowImg));
                                    ShowImg.IsVisible = true;
                                    ShowImg.FadeTo(1, 1000);
                                }
                            }
                            else
                            {
                                ShowImg.IsVisible = false;
                            }

                        }
                        else
                        {
                            labShow.IsVisible = false;
                            ShowGrid.IsVisible = false;
                        }
                        });
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Each error is logged only once while the same dictionary is in use, because
                    // the key is checked first. Repeated failures every 15 seconds stay silent
                    // until some other catch replaces ErrorHolding.
                    if (ErrorHolding == null)
                    {
                        ErrorHolding = new System.Collections.Generic.Dictionary<string, string>();
                    }
                    if (!ErrorHolding.ContainsKey("Error: GetPlaying Info From Stream FULL"))
                    {
                        ErrorHolding.Add("Error: GetPlaying Info From Stream FULL", ex.Message);
                        Analytics.TrackEvent("GetPlaying Info From Stream - CATCH: ", ErrorHolding);
                    }
                }
                // Every path, including a caught failure, ends with true, so callers cannot tell
                // from the result whether the fetch succeeded.
                return true;
            });
        }

        /// <summary>
        /// Searches iTunes for the track text and shows the first result that has a 100-pixel
        /// artwork URL. It is called on the main thread, so after its awaits it sets the images on
        /// that thread again.
        /// </summary>
        private async System.Threading.Tasks.Task ITunesNowPlaying(bool UseNewTheme, string NowPlaying)
        {
            // The text is escaped again here because the caller passes it already unescaped, and
            // it becomes the query term.
            var url = App.ITunesUrl + "search?term=" + Uri.EscapeDataString(NowPlaying);

            ServicePointManager.SecurityProtocol =
                            SecurityProtocolType.Tls12;
            var client = new RestClient(url);
            var request = new RestRequest();

            // Awaited, so that the main thread that calls this is not held up meanwhile.
            var response = await client.ExecuteGetAsync(request);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {

                    // Any parse failure, or a missing results list, ends in the empty catch below,
                    // and the images stay as they were.
                    var theMusic = JsonConvert.DeserializeObject<ITunesMusic>(response.Content);
                    if (theMusic != null)
                    {
                        var itune = theMusic.results.Where(x => x.artworkUrl100 != null).FirstOrDefault();
                        if (itune != null)
                        {
                            // With the new theme the artwork replaces the full background and is
                            // fitted to it. Otherwise it fills the smaller NowPlayingImg.
                            if (UseNewTheme)
                            {
                                await imgBackground.FadeTo(0,250);
                                // Replacing the size part "100x100" with "500x500" asks for the
                                // 500-pixel version.
                                imgBackground.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(ReplaceLastOccurrence(itune.artworkUrl100, "100x100", "500x500")));
                                imgBackground.HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                                imgBackground.VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
                                imgBackground.Aspect = Xamarin.Forms.Aspect.AspectFit;
                                imgBackground.IsVisible = true;
                                // The fade-in is not awaited, so the method finishes while the
                                // image is still fading in.
                                imgBackground.FadeTo(1, 1000);
                            }
                            else
                            {
                                await NowPlayingImg.FadeTo(0,250);
                                NowPlayingImg.Source = Xamarin.Forms.ImageSource.FromUri(new Uri(itune.artworkUrl100));
                                NowPlayingImg.Aspect = Xamarin.Forms.Aspect.AspectFit;
                                NowPlayingImg.IsVisible = true;

                                NowPlayingImg.FadeTo(1, 1000);
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Opens the platform share sheet with a fixed address and a title that includes the
        /// station's name.
        /// </summary>
        private async void tbShare_Clicked(object sender, EventArgs e)
        {
            ShareTextRequest request = new ShareTextRequest
            {
                Uri = "https://wavecast.example",
                Title = "Listen to " + _Station.Name + " on Wavecast"
            };
            await Share.RequestAsync(request);

        }

        /// <summary>
        /// Retry handler for the error label. With no station yet, LoadScreen searches for the
        /// closest one again. With a station already loaded, ChangeStation is skipped because the
        /// station is the same, while the layout, view model and fetch are set up again.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            labMessageHandle.Text = "Retrying.....";
            LoadScreen(_Station);
        }
    }
}
