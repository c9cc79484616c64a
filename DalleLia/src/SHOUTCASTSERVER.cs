namespace DalleLia
{
    /// <summary>
    /// The Shoutcast v2 stats document; only the current song title is read.
    /// </summary>
    public class SHOUTCASTSERVER
    {
        public string SONGTITLE { get; set; }
    }
}
