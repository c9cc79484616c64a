using System.Xml.Serialization;

namespace DalleLia
{
    /// <summary>
    /// Icecast's XSPF playlist of a mount; only the current track's title is read.
    /// </summary>
    [XmlRoot(Namespace = "http://xspf.org/ns/0/")]
    public class playlist
    {
        public playlistTrackList trackList { get; set; }
    }

    public class playlistTrackList
    {
        public playlistTrack track { get; set; }
    }

    public class playlistTrack
    {
        public string title { get; set; }
    }
}
