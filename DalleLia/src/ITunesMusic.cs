using System.Collections.Generic;

namespace DalleLia
{
    /// <summary>
    /// An iTunes Search API answer; only the artwork address of each result is read.
    /// </summary>
    public class ITunesMusic
    {
        public List<ITunesResult> results { get; set; }
    }

    public class ITunesResult
    {
        public string artworkUrl100 { get; set; }
    }
}
