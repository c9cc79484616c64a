namespace DalleLia
{
    /// <summary>
    /// What is on air now, as GetNowPlaying.php sends it.
    /// </summary>
    public class PlayingInfo
    {
        public string onAirNowPlayingArtist { get; set; }
        public string onAirNowPlayingTitle { get; set; }
        public string onAirNowPlayingImage { get; set; }
        public string MainBackgroundImg { get; set; }
        public string onAirShow { get; set; }
        public string onAirShowImage { get; set; }
    }
}
