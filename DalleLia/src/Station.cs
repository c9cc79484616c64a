using SQLite;

namespace DalleLia
{
    /// <summary>
    /// A station as the station API sends it and as it is saved in the local database.
    /// </summary>
    public class Station
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string Name { get; set; }
        public string Stream { get; set; }
        public int? StreamType { get; set; }
        public string Logo { get; set; }
        public string LogoPosSize { get; set; }
        public string TextColor { get; set; }
        public string BackgroundColor { get; set; }
        public string MainBackgroundColor { get; set; }
        public string MainBackgroundImg { get; set; }
        public string MainTextColor { get; set; }
        public string accessToken { get; set; }
        public string networked { get; set; }
        public bool isNetworked { get; set; }
    }
}
