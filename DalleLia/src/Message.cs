using Xamarin.Forms;

namespace DalleLia
{
    /// <summary>
    /// The page for messages to a station.
    /// </summary>
    public class Message : ContentPage
    {
        public Message(Station station)
        {
            Title = station.Name;
        }
    }
}
