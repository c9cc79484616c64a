/*
 * Holds three strings with no logic of its own.
 */
namespace DalleLia
{
    public class StationButton
    {
        public string url { get; set; }
        public string buttonurl { get; set; }
        public string content { get; set; }
    }
}
