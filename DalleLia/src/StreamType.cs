namespace DalleLia
{
    /// <summary>
    /// Where a station's now-playing information comes from. Stations carry these numbers.
    /// </summary>
    public enum StreamType
    {
        None,
        IceCast2,
        Shoutcast,
        IcecastFour,
        Radio_Co,
        CommunityRadioGroup
    }
}
