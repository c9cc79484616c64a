/*
 * Builds a page titled with the url that shows content in one label, colouring the label's text
 * and the page background from optional colour strings.
 */
using Xamarin.Forms;

namespace DalleLia
{
    /// <summary>
    /// Shows a station button's content, in the station's colours where they are set.
    /// </summary>
    public class Info : ContentPage
    {
        public Info(string textColor, string backgroundColor, string content, string url)
        {
            Title = url;
            ColorTypeConverter converter = new ColorTypeConverter();
            var label = new Label { Text = content };
            // A null or empty colour keeps the default; any other string is parsed as a
            // Xamarin.Forms colour, such as #FF0000.
            if (!string.IsNullOrEmpty(textColor))
            {
                label.TextColor = (Color)converter.ConvertFromInvariantString(textColor);
            }
            if (!string.IsNullOrEmpty(backgroundColor))
            {
                BackgroundColor = (Color)converter.ConvertFromInvariantString(backgroundColor);
            }
            Content = label;
        }
    }
}
