// Stand-in for the servers the app reads stations from: the station API (GetClosestStation.php,
// GetNowPlaying.php), the iTunes Search API and Shoutcast stats, all answered from stations.json
// (or the file named by the first argument), read again on each request.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

var dataFile = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : "stations.json";
var app = WebApplication.Create(args);
dataFile = Path.Combine(app.Environment.ContentRootPath, dataFile);

JsonArray Read(string list) => JsonNode.Parse(File.ReadAllText(dataFile))[list].AsArray();
string Text(JsonNode node, string name) => (string)node[name] ?? string.Empty;

app.MapGet("/api/GetClosestStation.php", (string search, double? lat, double? lon) =>
{
    var matches = Read("stations").Where(s => Text(s, "Name").Contains(search ?? string.Empty, StringComparison.OrdinalIgnoreCase));
    if (lat != null && lon != null)
    {
        matches = matches.OrderBy(s => Distance(lat.Value, lon.Value, (double)s["Latitude"], (double)s["Longitude"]));
    }
    var station = matches.FirstOrDefault()?.DeepClone().AsObject();
    if (station == null)
    {
        return Results.NotFound();
    }
    foreach (var serverOnly in new[] { "Latitude", "Longitude", "SongTitle", "NowPlaying" })
    {
        station.Remove(serverOnly);
    }
    return Results.Text(station.ToJsonString(), "application/json");
});

app.MapGet("/api/GetNowPlaying.php", (string at) =>
{
    var playing = Read("stations").Where(s => at != null && Text(s, "accessToken") == at && s["NowPlaying"] != null);
    return Results.Text(new JsonArray(playing.Select(s => s["NowPlaying"].DeepClone()).ToArray()).ToJsonString(), "application/json");
});

// Only term is read, and every word in it must appear in the artist or track name. The iTunes
// Search API also takes parameters such as limit, media and entity, which are ignored here.
app.MapGet("/search", (string term) =>
{
    var words = Regex.Split(term ?? string.Empty, @"\W+").Where(w => w.Length > 0);
    var tracks = Read("tracks").Where(t => words.All(w => (Text(t, "artistName") + " " + Text(t, "trackName")).Contains(w, StringComparison.OrdinalIgnoreCase)));
    var results = new JsonArray(tracks.Select(t => t.DeepClone()).ToArray());
    return Results.Text(new JsonObject { ["resultCount"] = results.Count, ["results"] = results }.ToJsonString(), "application/json");
});

// Shoutcast: a station's stats live at its Stream with the last "stream" turned into "stats".
app.MapFallback((HttpRequest request) =>
{
    var station = Read("stations").FirstOrDefault(s =>
    {
        var stream = Text(s, "Stream");
        var place = stream.LastIndexOf("stream");
        return place >= 0 && Uri.TryCreate(stream.Remove(place, 6).Insert(place, "stats"), UriKind.Absolute, out var stats) && stats.AbsolutePath == request.Path.Value;
    });
    if (station == null)
    {
        return Results.NotFound();
    }
    // Only three elements are sent, and two of them are fixed at 1. A Shoutcast v2 server's stats
    // also report peak and maximum listeners, bitrate and more.
    var stats = new XElement("SHOUTCASTSERVER", new XElement("CURRENTLISTENERS", 1), new XElement("SONGTITLE", Text(station, "SongTitle")), new XElement("STREAMSTATUS", 1));
    return Results.Text(stats.ToString(), "text/xml");
});

app.Run();

// Great-circle distance in kilometres (haversine).
static double Distance(double lat1, double lon1, double lat2, double lon2)
{
    double Radians(double degrees) => degrees * Math.PI / 180;
    var a = Math.Pow(Math.Sin(Radians(lat2 - lat1) / 2), 2) + Math.Cos(Radians(lat1)) * Math.Cos(Radians(lat2)) * Math.Pow(Math.Sin(Radians(lon2 - lon1) / 2), 2);
    return 6371 * 2 * Math.Asin(Math.Sqrt(a));
}
