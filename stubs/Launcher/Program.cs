// Stand-in for the Android system's part: starts MainActivity as the launcher icon would, shows the
// current page as text, and taps the views named on standard input on the main thread.
using System;
using System.Linq;
using Xamarin.Forms;

var instrumentation = new Android.App.Instrumentation();
instrumentation.CallActivityOnCreate(new DalleLia.Droid.MainActivity(), null);
string line;
while ((line = Console.ReadLine()) != null)
{
    var page = Application.Current.MainPage is NavigationPage navigation ? navigation.CurrentPage : Application.Current.MainPage;
    var name = line.Trim();
    if (name.Length > 0)
    {
        var view = page.FindByName<View>(name);
        if (view == null)
        {
            Console.WriteLine($"no view named {name}");
            continue;
        }
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
        {
            // Taps go straight to each TapGestureRecognizer on the main thread, with no touch
            // hit-testing, so a view that is covered still receives the tap.
            instrumentation.RunOnMainSync(() => tap.SendTapped(view));
        }
    }
    Console.WriteLine($"page background {page.BackgroundColor.ToHex()}");
    Show(page);
}

static void Show(Element element)
{
    if (element is VisualElement visual && !visual.IsVisible)
    {
        return;
    }
    if (!string.IsNullOrEmpty(element.StyleId))
    {
        switch (element)
        {
            case Label label:
                Console.WriteLine($"  {label.StyleId}: \"{label.Text}\" {label.TextColor.ToHex()}");
                break;
            case Image image:
                var source = image.Source is UriImageSource uri ? uri.Uri.ToString() : (image.Source as FileImageSource)?.File;
                Console.WriteLine($"  {image.StyleId}: {source} width {image.WidthRequest} {Options(image.VerticalOptions)}/{Options(image.HorizontalOptions)}");
                break;
            case WebView web:
                var html = (web.Source as HtmlWebViewSource)?.Html ?? string.Empty;
                Console.WriteLine($"  {web.StyleId}: {html.Substring(0, Math.Min(html.Length, 80))}");
                break;
            case Grid grid:
                Console.WriteLine($"  {grid.StyleId}: {grid.BackgroundColor.ToHex()}");
                break;
        }
    }
    foreach (var child in ((IElementController)element).LogicalChildren)
    {
        Show(child);
    }
}

static string Options(LayoutOptions options) => options.Alignment + (options.Expands ? "AndExpand" : string.Empty);
